/*
 * Builds the expected path of a despacho's PDF inside the spool folder read from Config.ini under
 * Program Files, preferring a subfolder named after the CUIT.
 */
using System;
using System.IO;

namespace Alpha.EnviarPdf
{
    public static class PdfHelper
    {
        public static string ObtenerPathPdf(string cuit, string despacho)
        {
            IniFile ini = new IniFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),@"Nortesoft\SIM-UP\Config.ini"));
            string rutaSpool = ini.Read("RUTASPOOLDESTINY", "Opciones");
            string pathPdf;
            if (cuit != null)
            {
                string pathCuit = Path.Combine(rutaSpool, cuit);
                // The CUIT subfolder is used only when the file already exists there; the fallback
                // path in the spool root is returned without checking that the file exists.
                // Example: cuit "123", despacho "A1" gives spool\123\A1.pdf if that file is
                // present, else spool\A1.pdf.
                if (Directory.Exists(pathCuit) && File.Exists(Path.Combine(pathCuit, despacho + ".pdf")))
                {
                    pathPdf = Path.Combine(pathCuit, despacho + ".pdf");
                }
                else
                {
                    pathPdf = Path.Combine(rutaSpool, despacho + ".pdf");
                }
            }
            else
            {
                // A null cuit goes straight to the spool root.
                pathPdf = Path.Combine(rutaSpool, despacho + ".pdf");
            }
            return pathPdf;

        }
    }
}

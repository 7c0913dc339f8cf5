/*
 * Builds a temporary working folder that holds a spool directory and a Config.ini pointing to it.
 * It then makes that folder the current directory, checks three path lookups, and restores the
 * previous directory in finally.
 */
using System;
using System.IO;
using Xunit;

namespace Alpha.EnviarPdf
{
    /// <summary>
    /// PdfHelper reads Config.ini from the working directory, since ProgramFiles is "" here.
    /// </summary>
    public class PdfHelperTests
    {
        [Fact]
        public void ObtenerPathPdf_TomaLaCarpetaDelCuitSoloSiTieneElPdf()
        {
            string anterior = Directory.GetCurrentDirectory();
            string trabajo = Directory.CreateTempSubdirectory().FullName;
            string spool = Path.Combine(trabajo, "spool");
            Directory.CreateDirectory(Path.Combine(spool, "20111"));
            File.WriteAllText(Path.Combine(spool, "20111", "D1.pdf"), "");
            // Where backslash is not a directory separator, this writes a single file whose name
            // contains the backslashes; no folders are created for it.
            File.WriteAllText(Path.Combine(trabajo, @"Nortesoft\SIM-UP\Config.ini"), "[opciones]\nRutaSpoolDestiny = " + spool + "\n");
            try
            {
                Directory.SetCurrentDirectory(trabajo);
                Assert.Equal(Path.Combine(spool, "20111", "D1.pdf"), PdfHelper.ObtenerPathPdf("20111", "D1"));
                // The CUIT folder exists but has no D2.pdf, so the path falls back to the spool
                // root. The spool root has no D2.pdf either, so that path is returned without
                // being checked.
                Assert.Equal(Path.Combine(spool, "D2.pdf"), PdfHelper.ObtenerPathPdf("20111", "D2"));
                Assert.Equal(Path.Combine(spool, "D1.pdf"), PdfHelper.ObtenerPathPdf(null, "D1"));
            }
            finally
            {
                // The current directory is process-wide, so it must be restored for the other
                // tests.
                Directory.SetCurrentDirectory(anterior);
            }
        }
    }
}

using System;

namespace Alpha.EnviarPdf
{
    /// <summary>
    /// A caller's part: looks a dispatch up, finds its PDF and mails it to a group of its CUIT.
    /// </summary>
    public static class Programa
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out int idGrupo))
            {
                Console.Error.WriteLine("uso: dotnet run --project example -- <despacho> <idGrupo> [cuerpo]");
                return 2;
            }
            AccesoDatosEnviarPdf.ObtenerDatosDespacho(args[0], out string cuit, out string tipoOperacion);
            string pathPdf = PdfHelper.ObtenerPathPdf(cuit, args[0]);
            EnviadorPdf.Enviar(args[0], pathPdf, cuit, idGrupo, args.Length > 2 ? args[2] : null);
            Console.WriteLine("Despacho " + args[0] + " (" + tipoOperacion + ", CUIT " + cuit + "): " + pathPdf + " enviado al grupo " + idGrupo);
            return 0;
        }
    }
}

namespace Alpha.EnviarPdf
{
    /// <summary>
    /// SMTP settings used to send the dispatch PDF.
    /// </summary>
    public class ConfiguracionMail
    {
        public string Remitente { get; set; }
        public string Host { get; set; }
        public string Usuario { get; set; }
        public string Contraseña { get; set; }
        public bool Ssl { get; set; }
        public int Puerto { get; set; }
    }
}

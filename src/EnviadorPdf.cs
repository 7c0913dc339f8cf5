/*
 * Emails one PDF for a despacho. It loads the SMTP settings, and the recipients for the given CUIT
 * and group, from AccesoDatosEnviarPdf, then configures an SmtpClient from those settings. It
 * sends a single message with the file attached, subject "Operación " plus the despacho, and every
 * recipient in To; for example, despacho "A1" gives "Operación A1".
 */
using System.Net;
using System.Net.Mail;

namespace Alpha.EnviarPdf
{
    public static class EnviadorPdf
    {
        public static void Enviar(string despacho, string pathPdf, string cuit, int grupo, string cuerpoMensaje = null)
        {
            var configuracion = AccesoDatosEnviarPdf.ObtenerConfiguracionMail();
            var mailsDestinos = AccesoDatosEnviarPdf.ObtenerMails(cuit, grupo);
            using (SmtpClient smtpClient = new SmtpClient())
            {
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.EnableSsl = configuracion.Ssl;
                smtpClient.Host = configuracion.Host;
                smtpClient.Credentials = new NetworkCredential(configuracion.Usuario, configuracion.Contraseña);
                smtpClient.Port = configuracion.Puerto;
                using (MailMessage mail = new MailMessage())
                {
                    // Attachment opens the file right away, so a missing pathPdf throws here, before
                    // anything is sent.
                    mail.Attachments.Add(new Attachment(pathPdf));
                    mail.From = new MailAddress(configuracion.Remitente);
                    mail.Subject = "Operación " + despacho;
                    // When cuerpoMensaje is null or empty, the body is left empty.
                    if (!string.IsNullOrEmpty(cuerpoMensaje))
                    {
                        mail.Body = cuerpoMensaje;
                    }
                    foreach (string mailDestino in mailsDestinos)
                    {
                        // Each address is parsed as it is added, so a malformed stored address
                        // throws here and nothing is sent.
                        mail.To.Add(mailDestino);
                    }
                    // If ObtenerMails found no address, Send throws InvalidOperationException
                    // because the message has no recipients. Disposing the message afterwards also
                    // releases the attached file.
                    smtpClient.Send(mail);
                }
            }
        }
    }
}

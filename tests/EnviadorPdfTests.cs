using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;
using netDumbster.smtp;
using Xunit;

namespace Alpha.EnviarPdf
{
    /// <summary>
    /// The PDF mailed to the SMTP server that the seeded Parametros row names (127.0.0.1:2525).
    /// </summary>
    public class EnviadorPdfTests
    {
        private static string EscribirPdf()
        {
            string pdf = Path.Combine(Directory.CreateTempSubdirectory().FullName, "26001IC04000123K.pdf");
            // The content is compared byte for byte with the decoded attachment in the first test.
            File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");
            return pdf;
        }

        [Fact]
        public void Enviar_MandaElPdfALosMailsDelCuitEnElGrupo()
        {
            string pdf = EscribirPdf();
            using (var servidor = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(2525).Build())
            {
                EnviadorPdf.Enviar("26001IC04000123K", pdf, "30712345678", 1, "Adjuntamos el despacho.");
                File.Open(pdf, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                // The server keeps the raw message text, which MimeKit parses so that the headers,
                // body and attachment can be checked.
                var mensaje = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(Assert.Single(servidor.ReceivedEmail).Data)));
                Assert.Equal("despachos@agencia.example", mensaje.From.Mailboxes.Single().Address);
                // Sorted so the check does not depend on the order of recipients in the To header.
                Assert.Equal(new[] { "aduana@importadora.example", "compras@importadora.example" }, mensaje.To.Mailboxes.Select(m => m.Address).OrderBy(a => a));
                Assert.Equal(("Operación 26001IC04000123K", "Adjuntamos el despacho."), (mensaje.Subject, mensaje.TextBody.Trim()));
                var adjunto = (MimePart)Assert.Single(mensaje.Attachments);
                var contenido = new MemoryStream();
                adjunto.Content.DecodeTo(contenido);
                Assert.Equal(("26001IC04000123K.pdf", File.ReadAllText(pdf)), (adjunto.FileName, Encoding.ASCII.GetString(contenido.ToArray())));
            }
        }

        [Fact]
        public void Enviar_FallaSinPdfOSinMailsEnElGrupo()
        {
            string pdf = EscribirPdf();
            using (var servidor = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(2525).Build())
            {
                // A missing file must throw FileNotFoundException, with no mail sent.
                Assert.Throws<FileNotFoundException>(() => EnviadorPdf.Enviar("26001IC04000123K", pdf + ".falta", "30712345678", 1));
                // CUIT 20234567890 has no mails in group 2, so there is nobody to send to and
                // Enviar must throw InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => EnviadorPdf.Enviar("26001EC01000456M", pdf, "20234567890", 2));
                File.Open(pdf, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                // Neither failing call may reach the SMTP server.
                Assert.Equal(0, servidor.ReceivedEmailCount);
            }
        }
    }
}

/*
 * Checks the data-access calls both against fixed seeded values and through create, change and
 * delete round trips that put the tables back as they found them. Several tests write to the same
 * shared database, and one of them changes the SSL flag that another test reads, so test
 * parallelization is turned off for the whole assembly. CambiarSsl bypasses the code under test:
 * it opens its own SqlConnection to the SEGUIMIENTO catalog, using the connection string that
 * DamNetMain gives.
 */
using System.Data.SqlClient;
using System.Linq;
using Alpha.DamNet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alpha.EnviarPdf
{
    /// <summary>
    /// The data access through the SQL Server stand-in, on the rows that schema.sql seeds.
    /// </summary>
    public class AccesoDatosTests
    {
        [Fact]
        public void ObtenerDatosDespacho_DaCuitYTipo_YVaciosSiNoExiste()
        {
            AccesoDatosEnviarPdf.ObtenerDatosDespacho("26001EC01000456M", out string cuit, out string tipo);
            Assert.Equal(("20234567890", "E"), (cuit, tipo));
            // An unknown dispatch gives empty strings in both out values rather than null or an
            // exception.
            AccesoDatosEnviarPdf.ObtenerDatosDespacho("NO-EXISTE", out cuit, out tipo);
            Assert.Equal(("", ""), (cuit, tipo));
        }

        [Fact]
        public void ObtenerAgentes_DaLosAgentes()
        {
            var agente = AccesoDatosEnviarPdf.ObtenerAgentes().Single(a => a.idAgente == 2);
            Assert.Equal(("Exportaciones Andinas SRL", "20234567890"), (agente.Nombre, agente.Cuit));
        }

        [Fact]
        public void Grupos_SeAgreganRenombranYBorran()
        {
            AccesoDatosEnviarPdf.AgregarGrupo("Prueba grupos");
            // Single throws if more than one group is named "Prueba grupos", for example one left
            // behind by an earlier run that failed before the rename.
            int id = AccesoDatosEnviarPdf.ObtenerGrupos().Single(g => g.Nombre == "Prueba grupos").Id;
            AccesoDatosEnviarPdf.ModificarGrupo(id, "Prueba renombrado");
            Assert.Equal("Prueba renombrado", AccesoDatosEnviarPdf.ObtenerGrupos().Single(g => g.Id == id).Nombre);
            AccesoDatosEnviarPdf.BorrarGrupo(id);
            Assert.DoesNotContain(AccesoDatosEnviarPdf.ObtenerGrupos(), g => g.Id == id);
            // A name of 51 characters must be refused by the database. The refusal reaches the
            // caller as a SqlException, and its message must contain "too long".
            Assert.Contains("too long", Assert.Throws<SqlException>(() => AccesoDatosEnviarPdf.AgregarGrupo(new string('x', 51))).Message);
        }

        [Fact]
        public void MailsDeAgente_SeAgreganModificanYEliminan()
        {
            AccesoDatosEnviarPdf.AgregarMail(new MailImpoExpo { IdGrupo = 1, Cuit = "27111111119", Email = "uno@prueba.example" });
            // Assert.Single assumes the CUIT 27111111119 has no seeded mails, so the only one
            // found is the row added just above.
            var mail = Assert.Single(AccesoDatosEnviarPdf.SeleccionarMailsDeAgente("27111111119"));
            Assert.Equal(("Despachos", "uno@prueba.example"), (mail.Grupo, mail.Email));
            mail.IdGrupo = 2;
            mail.Email = "dos@prueba.example";
            AccesoDatosEnviarPdf.ModificarMail(mail);
            mail = Assert.Single(AccesoDatosEnviarPdf.SeleccionarMailsDeAgente("27111111119"));
            // Moving the mail from group 1 to group 2 is checked through the group name that the
            // query joins in: "Despachos" before the change, "Facturacion" after it.
            Assert.Equal(("Facturacion", "dos@prueba.example"), (mail.Grupo, mail.Email));
            AccesoDatosEnviarPdf.EliminarMail(mail.IdMail);
            Assert.Empty(AccesoDatosEnviarPdf.SeleccionarMailsDeAgente("27111111119"));
        }

        [Fact]
        public void ObtenerMails_DaSoloLosDelCuitEnEseGrupo()
        {
            // Sorting in descending order makes the check independent of row order. "compras…"
            // sorts after "aduana…", so it comes first. Mails of other CUITs in group 1, and this
            // CUIT's mails in other groups, must not appear.
            Assert.Equal(new[] { "compras@importadora.example", "aduana@importadora.example" }, AccesoDatosEnviarPdf.ObtenerMails("30712345678", 1).OrderByDescending(m => m));
        }

        [Fact]
        public void ObtenerConfiguracionMail_DaLosParametros_YSslConCualquierValorNoCero()
        {
            var configuracion = AccesoDatosEnviarPdf.ObtenerConfiguracionMail();
            Assert.Equal(("despachos@agencia.example", "127.0.0.1", "despachos", "clave", false, 2525),
                (configuracion.Remitente, configuracion.Host, configuracion.Usuario, configuracion.Contraseña, configuracion.Ssl, configuracion.Puerto));
            // -1 checks that any non-zero stored value reads as true, not only 1.
            CambiarSsl(-1);
            try
            {
                Assert.True(AccesoDatosEnviarPdf.ObtenerConfiguracionMail().Ssl);
            }
            finally
            {
                // Runs even if the assertion fails, putting the seeded 0 back so later tests see
                // the original settings.
                CambiarSsl(0);
            }
        }

        private static void CambiarSsl(int valor)
        {
            using (var conexion = new SqlConnection(new DamNetMain().getDatosConexion("SEGUIMIENTO").ConnectionStringNet))
            using (var comando = new SqlCommand("UPDATE dbo.Parametros SET SmtpEnableSsl=@Ssl WHERE Id=1", conexion))
            {
                conexion.Open();
                comando.Parameters.AddWithValue("@Ssl", valor);
                comando.ExecuteNonQuery();
            }
        }
    }
}

/*
 * Static data access for sending despacho PDFs by mail. Each method creates a fresh DamNetMain,
 * fetches a connection string for a name (HISTORIAL, CONTABLE or SEGUIMIENTO), opens its own
 * SqlConnection, runs one statement and disposes everything before returning. Statements that take
 * input pass it as parameters. Reads map rows into Agente, GrupoMail, MailImpoExpo or
 * ConfiguracionMail objects; writes call ExecuteNonQuery and discard the affected-row count. No
 * state is kept between calls, so the methods can run in any order; EnviadorPdf calls
 * ObtenerConfiguracionMail and ObtenerMails to build and address its message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Alpha.DamNet;

namespace Alpha.EnviarPdf
{
    public static class AccesoDatosEnviarPdf
    {
        /// <summary>
        /// Looks up a despacho in the HISTORIAL database and hands back its CUIT_IMPO_EXPO and
        /// TIPO_IMPO_EXPO columns through the out parameters; a NULL column also becomes an empty
        /// string, since DBNull.ToString returns one.
        /// </summary>
        public static void ObtenerDatosDespacho(string despacho, out string cuit, out string tipoOperacion)
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("HISTORIAL").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                comando.CommandText = "SELECT CUIT_IMPO_EXPO,TIPO_IMPO_EXPO FROM dbo.CARATULA_CARATULA WHERE DESPACHO=@Despacho";
                comando.Parameters.AddWithValue("@Despacho", despacho);
                using (var lector = comando.ExecuteReader())
                {
                    // When no row matches the despacho both values come back empty.
                    cuit = string.Empty;
                    tipoOperacion = string.Empty;
                    // Only the first row is read; with no ORDER BY, which row comes first among
                    // several matches is up to the server.
                    if (lector.Read())
                    {
                        cuit = lector["CUIT_IMPO_EXPO"].ToString();
                        tipoOperacion = lector["TIPO_IMPO_EXPO"].ToString();
                    }
                }

            }
        }

        /// <summary>
        /// Reads every row of dbo.Agentes, mapping Generadorid to idAgente and Documento_Numero to
        /// Cuit. An empty table gives an empty list. A NULL Generadorid makes Convert.ToInt32 throw
        /// InvalidCastException, which ends the call with no list returned.
        /// </summary>
        public static List<Agente> ObtenerAgentes()
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            List<Agente> listaAgentes = new List<Agente>();
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                comando.CommandText = "SELECT Generadorid,Nombre,Documento_Numero FROM dbo.Agentes";
                using (var lector = comando.ExecuteReader())
                {
                    while (lector.Read())
                    {
                        var agente = new Agente();
                        agente.idAgente = Convert.ToInt32(lector["Generadorid"]);
                        agente.Nombre = lector["Nombre"].ToString();
                        agente.Cuit = lector["Documento_Numero"].ToString();
                        listaAgentes.Add(agente);
                    }
                }
            }
            return listaAgentes;
        }

        public static List<GrupoMail> ObtenerGrupos()
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            List<GrupoMail> lista = new List<GrupoMail>();
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                // SELECT * is used, but only the Id and Grupo columns are read by name, so extra
                // columns are ignored and renaming either one breaks this mapping; Grupo ends up
                // in Nombre.
                comando.CommandText = "SELECT * FROM dbo.GruposMail";
                using (var lector = comando.ExecuteReader())
                {
                    while (lector.Read())
                    {
                        var grupo = new GrupoMail();
                        grupo.Id = Convert.ToInt32(lector["Id"]);
                        grupo.Nombre = lector["Grupo"].ToString();
                        lista.Add(grupo);
                    }
                }
            }
            return lista;
        }

        public static void AgregarGrupo(string nombreGrupo)
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                // With no column list, the single value must line up with the table's insertable
                // columns; if dbo.GruposMail gains another required column, this insert fails.
                comando.CommandText = "INSERT INTO dbo.GruposMail VALUES(@Nombre)";
                comando.Parameters.AddWithValue("@Nombre", nombreGrupo);
                comando.ExecuteNonQuery();
            }
        }

        public static void ModificarGrupo(int idGrupo, string nombreGrupo)
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                comando.CommandText = "UPDATE dbo.GruposMail SET Grupo=@Nombre WHERE Id=@Id";
                comando.Parameters.AddWithValue("@Nombre", nombreGrupo);
                comando.Parameters.AddWithValue("@Id", idGrupo);
                // An Id that matches no row changes nothing and raises no error, because the count
                // returned by ExecuteNonQuery is not checked; the same holds for the deletes
                // below.
                comando.ExecuteNonQuery();
            }
        }

        public static void BorrarGrupo(int idGrupo)
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                comando.CommandText = "DELETE FROM dbo.GruposMail WHERE Id=@Id";
                comando.Parameters.AddWithValue("@Id", idGrupo);
                comando.ExecuteNonQuery();
            }
        }

        public static List<MailImpoExpo> SeleccionarMailsDeAgente(string cuit)
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            List<MailImpoExpo> listaMail = new List<MailImpoExpo>();
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                // The inner join drops any mail whose IdGrupo has no row in dbo.GruposMail. m.Id
                // is qualified because both tables have an Id column. Grupo, the group's name,
                // comes from the joined table.
                comando.CommandText = "SELECT m.Id,IdGrupo,Grupo,Cuit,Mail FROM dbo.MailImpoexpo AS m INNER JOIN dbo.GruposMail AS g ON m.IdGrupo=g.Id WHERE Cuit=@Cuit";
                comando.Parameters.AddWithValue("@Cuit", cuit);
                using (var lector = comando.ExecuteReader())
                {
                    while (lector.Read())
                    {
                        var mail = new MailImpoExpo();
                        mail.IdMail = Convert.ToInt32(lector["Id"]);
                        mail.IdGrupo = Convert.ToInt32(lector["IdGrupo"]);
                        mail.Grupo = lector["Grupo"].ToString();
                        mail.Cuit = lector["Cuit"].ToString();
                        mail.Email = lector["Mail"].ToString();
                        listaMail.Add(mail);
                    }
                }
            }
            return listaMail;
        }

        public static void AgregarMail(MailImpoExpo mail)
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                // Values are given by position, so IdGrupo, Cuit and Mail must be the table's
                // insertable columns in that order; the IdMail and Grupo on the argument are not
                // used.
                comando.CommandText = "INSERT INTO dbo.MailImpoExpo VALUES (@IdGrupo,@Cuit,@Mail)";
                comando.Parameters.AddWithValue("@IdGrupo", mail.IdGrupo);
                comando.Parameters.AddWithValue("@Cuit", mail.Cuit);
                comando.Parameters.AddWithValue("@Mail", mail.Email);
                comando.ExecuteNonQuery();
            }
        }

        public static void EliminarMail(int idMail)
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                comando.CommandText = "DELETE FROM dbo.MailImpoExpo WHERE Id=@IdMail";
                comando.Parameters.AddWithValue("@IdMail", idMail);
                comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Overwrites IdGrupo, Cuit and Mail on the row whose Id equals mail.IdMail; the Grupo name
        /// on the argument is ignored, because only IdGrupo is stored.
        /// </summary>
        public static void ModificarMail(MailImpoExpo mail)
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                comando.CommandText = "Update dbo.MailImpoExpo SET IdGrupo=@IdGrupo,Cuit=@Cuit,Mail=@Mail WHERE Id=@IdMail";
                comando.Parameters.AddWithValue("@IdMail", mail.IdMail);
                comando.Parameters.AddWithValue("@IdGrupo", mail.IdGrupo);
                comando.Parameters.AddWithValue("@Cuit", mail.Cuit);
                comando.Parameters.AddWithValue("@Mail", mail.Email);
                comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the addresses filed under one CUIT for one group, which becomes EnviadorPdf's
        /// recipient list; no match gives an empty list, not null.
        /// </summary>
        public static List<string> ObtenerMails(string cuit, int idGrupo)
        {
            List<string> listaMails = new List<string>();
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("CONTABLE").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                comando.CommandText = "SELECT Mail FROM dbo.MailImpoExpo WHERE Cuit=@Cuit AND IdGrupo=@Grupo";
                comando.Parameters.AddWithValue("@Cuit", cuit);
                comando.Parameters.AddWithValue("@Grupo", idGrupo);
                using (var lector = comando.ExecuteReader())
                {
                    while (lector.Read())
                    {
                        listaMails.Add(lector["Mail"].ToString());
                    }
                    // Returning inside the using blocks still disposes the reader, command and
                    // connection once the list is built.
                    return listaMails;
                }
            }
        }

        public static ConfiguracionMail ObtenerConfiguracionMail()
        {
            DamNetMain dam = new DamNetMain();
            var cadenaConexion = dam.getDatosConexion("SEGUIMIENTO").ConnectionStringNet;
            using (var conexion = new SqlConnection(cadenaConexion))
            using (var comando = conexion.CreateCommand())
            {
                conexion.Open();
                // Settings come from the row with Id=1 in dbo.Parametros of the SEGUIMIENTO
                // database; if that row is missing, the object is returned as constructed, with
                // nothing read into it.
                comando.CommandText = "SELECT EmailFrom,SmtpServer,SmtpUsuario,SmtpPasword,SmtpEnableSsl,SmtpPuerto FROM dbo.Parametros WHERE Id=1";
                ConfiguracionMail configuracion = new ConfiguracionMail();
                using (var lector = comando.ExecuteReader())
                {
                    // Each row read overwrites the previous values, so if several rows matched,
                    // the last one would win.
                    while (lector.Read())
                    {
                        configuracion.Remitente = lector["EmailFrom"].ToString();
                        configuracion.Host = lector["SmtpServer"].ToString();
                        configuracion.Usuario = lector["SmtpUsuario"].ToString();
                        configuracion.Contraseña = lector["SmtpPasword"].ToString();
                        // Any non-zero SmtpEnableSsl counts as true: 1 gives Ssl true and 0 gives
                        // false; a NULL throws InvalidCastException.
                        configuracion.Ssl = Convert.ToInt32(lector["SmtpEnableSsl"]) != 0;
                        configuracion.Puerto = Convert.ToInt32(lector["SmtpPuerto"]);
                    }
                }
                return configuracion;
            }
        }
    }
}

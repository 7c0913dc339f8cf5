// Stand-in for SQL Server, which cannot be had on these machines: it speaks the part of TDS that
// System.Data.SqlClient uses, on 127.0.0.1:1433, and runs each statement on the PostgreSQL database
// named by the login's catalog in lower case. It holds no SQL and no rows of its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Npgsql;

namespace Alpha.EnviarPdf
{
    /// <summary>
    /// One TDS session for each client connection, each with its own PostgreSQL connection.
    /// </summary>
    public class ServidorTds
    {
        private static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly NetworkStream red;
        private int tamañoPaquete = 4096;
        private NpgsqlConnection postgres;

        private ServidorTds(NetworkStream red)
        {
            this.red = red;
        }

        public static void Main()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 1433);
            escucha.Start();
            while (true)
            {
                var cliente = escucha.AcceptTcpClient();
                Task.Run(() => new ServidorTds(cliente.GetStream()).Atender());
            }
        }

        /// <summary>
        /// Answers each request message until the client closes the connection.
        /// </summary>
        private void Atender()
        {
            try
            {
                while (true)
                {
                    byte[] carga = LeerMensaje(out byte tipo);
                    var respuesta = new MemoryStream();
                    var salida = new BinaryWriter(respuesta);
                    if (tipo == 0x12)
                    {
                        // PRELOGIN: encryption not supported, so no TLS.
                        salida.Write(new byte[] { 1, 0, 6, 0, 1, 0xFF, 2 });
                    }
                    else if (tipo == 0x10)
                    {
                        Iniciar(carga, salida);
                    }
                    else if (tipo == 0x06)
                    {
                        // An attention message is only acknowledged with a DONE carrying the
                        // attention flag. Unlike SQL Server, nothing is cancelled, since each
                        // request here is answered in full before the next message is read.
                        Terminar(salida, 0x20, 0, 0);
                    }
                    else
                    {
                        try
                        {
                            // SQLBatch and RPC both start with ALL_HEADERS, whose first 4 bytes give its length.
                            var datos = new BinaryReader(new MemoryStream(carga));
                            datos.BaseStream.Position = datos.ReadInt32();
                            if (tipo == 0x01)
                            {
                                int inicio = (int)datos.BaseStream.Position;
                                Ejecutar(Encoding.Unicode.GetString(carga, inicio, carga.Length - inicio), new List<NpgsqlParameter>(), salida);
                            }
                            else
                            {
                                // Every RPC is handled as sp_executesql, since the procedure id is
                                // skipped without being checked; SQL Server runs whichever
                                // procedure the request names.
                                EjecutarRpc(datos, salida);
                            }
                        }
                        catch (Exception e)
                        {
                            // The partly written response is dropped. Any failure, including one
                            // raised by PostgreSQL, is then reported as error number 50000 with
                            // the exception's own message, unlike SQL Server, which gives its own
                            // error numbers and wording.
                            respuesta.SetLength(0);
                            Error(salida, e.Message);
                        }
                    }
                    Enviar(respuesta.ToArray());
                }
            }
            catch (EndOfStreamException)
            {
            }
            finally
            {
                red.Dispose();
                postgres?.Dispose();
            }
        }

        private byte[] LeerMensaje(out byte tipo)
        {
            var mensaje = new MemoryStream();
            byte[] cabecera = new byte[8];
            do
            {
                red.ReadExactly(cabecera);
                tipo = cabecera[0];
                byte[] carga = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                red.ReadExactly(carga);
                mensaje.Write(carga);
            } while ((cabecera[1] & 1) == 0);
            return mensaje.ToArray();
        }

        private void Enviar(byte[] datos)
        {
            int tramo = tamañoPaquete - 8;
            byte numero = 1;
            for (int desde = 0; ; desde += tramo)
            {
                int largo = Math.Min(tramo, datos.Length - desde);
                bool ultimo = desde + largo == datos.Length;
                red.Write(new byte[] { 4, (byte)(ultimo ? 1 : 0), (byte)((largo + 8) >> 8), (byte)(largo + 8), 0, 0, numero++, 0 });
                red.Write(datos, desde, largo);
                if (ultimo)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// LOGIN7: opens the PostgreSQL database of the catalog and acknowledges the login.
        /// </summary>
        private void Iniciar(byte[] carga, BinaryWriter salida)
        {
            tamañoPaquete = BitConverter.ToInt32(carga, 8);
            int inicio = BitConverter.ToUInt16(carga, 68);
            int largo = BitConverter.ToUInt16(carga, 70);
            var cadena = new NpgsqlConnectionStringBuilder { Host = "/var/run/postgresql", Username = "root", Pooling = false };
            cadena.Database = Encoding.Unicode.GetString(carga, inicio, largo * 2).ToLowerInvariant();
            postgres = new NpgsqlConnection(cadena.ConnectionString);
            postgres.Open();
            // Only a collation ENVCHANGE comes before the LOGINACK. SQL Server also reports the
            // database, language and packet size, so here both sides just use the packet size the
            // client asked for.
            salida.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
            salida.Write(Intercalacion);
            salida.Write((byte)0);
            byte[] programa = Encoding.Unicode.GetBytes("SqlServer");
            salida.Write((byte)0xAD);
            salida.Write((ushort)(programa.Length + 10));
            salida.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(programa.Length / 2) });
            salida.Write(programa);
            salida.Write(new byte[] { 0x0F, 0, 0x07, 0xD0 });
            Terminar(salida, 0, 0, 0);
        }

        /// <summary>
        /// RPC sp_executesql: the statement, its declarations (not needed) and the named values.
        /// </summary>
        private void EjecutarRpc(BinaryReader datos, BinaryWriter salida)
        {
            // Procedure id (sp_executesql) and option flags.
            datos.ReadBytes(6);
            string sql = null;
            var parametros = new List<NpgsqlParameter>();
            while (datos.BaseStream.Position < datos.BaseStream.Length)
            {
                string nombre = Encoding.Unicode.GetString(datos.ReadBytes(datos.ReadByte() * 2));
                datos.ReadByte();
                object valor = LeerValor(datos);
                if (sql == null)
                {
                    sql = (string)valor;
                }
                else if (nombre != "")
                {
                    parametros.Add(new NpgsqlParameter(nombre, valor ?? DBNull.Value));
                }
            }
            Ejecutar(sql, parametros, salida);
        }

        private static object LeerValor(BinaryReader datos)
        {
            byte tipo = datos.ReadByte();
            if (tipo == 0x26)
            {
                datos.ReadByte();
                int largo = datos.ReadByte();
                return largo == 0 ? null : largo == 4 ? datos.ReadInt32() : (object)datos.ReadInt64();
            }
            // NVARCHAR up to 4000 characters; a longer one (maxlen FFFF, sent as PLP) is not taken.
            if (tipo == 0xE7 && datos.ReadUInt16() != 0xFFFF)
            {
                datos.ReadBytes(5);
                int largo = datos.ReadUInt16();
                return largo == 0xFFFF ? null : Encoding.Unicode.GetString(datos.ReadBytes(largo));
            }
            // Parameters of other types, such as bit, datetime or decimal, end here and come back
            // to the client as an error, where SQL Server would accept them.
            throw new NotSupportedException("TDS type 0x" + tipo.ToString("X2") + " is not supported by the stand-in");
        }

        /// <summary>
        /// Runs the SQL on PostgreSQL and writes each result set, then the count of rows affected.
        /// </summary>
        private void Ejecutar(string sql, List<NpgsqlParameter> parametros, BinaryWriter salida)
        {
            using var comando = new NpgsqlCommand(sql, postgres);
            comando.Parameters.AddRange(parametros.ToArray());
            using var lector = comando.ExecuteReader();
            do
            {
                if (lector.FieldCount == 0)
                {
                    continue;
                }
                // Integer columns go as INTN of 4 or 8 bytes; every other column as NVARCHAR.
                var anchos = new int[lector.FieldCount];
                salida.Write((byte)0x81);
                salida.Write((ushort)anchos.Length);
                for (int i = 0; i < anchos.Length; i++)
                {
                    var codigo = Type.GetTypeCode(lector.GetFieldType(i));
                    // A smallint column is sent as a 4-byte int, so the client reads it as Int32,
                    // where SQL Server would report smallint.
                    anchos[i] = codigo == TypeCode.Int64 ? 8 : codigo == TypeCode.Int32 || codigo == TypeCode.Int16 ? 4 : 0;
                    salida.Write(0);
                    salida.Write((ushort)1);
                    if (anchos[i] > 0)
                    {
                        salida.Write(new byte[] { 0x26, (byte)anchos[i] });
                    }
                    else
                    {
                        salida.Write((byte)0xE7);
                        salida.Write((ushort)8000);
                        salida.Write(Intercalacion);
                    }
                    byte[] nombre = Encoding.Unicode.GetBytes(lector.GetName(i));
                    salida.Write((byte)(nombre.Length / 2));
                    salida.Write(nombre);
                }
                long filas = 0;
                while (lector.Read())
                {
                    filas++;
                    salida.Write((byte)0xD1);
                    for (int i = 0; i < anchos.Length; i++)
                    {
                        object valor = lector.GetValue(i);
                        if (valor is DBNull && anchos[i] > 0)
                        {
                            salida.Write((byte)0);
                        }
                        else if (anchos[i] == 8)
                        {
                            salida.Write((byte)8);
                            salida.Write(Convert.ToInt64(valor));
                        }
                        else if (anchos[i] == 4)
                        {
                            salida.Write((byte)4);
                            salida.Write(Convert.ToInt32(valor));
                        }
                        else if (valor is DBNull)
                        {
                            salida.Write((ushort)0xFFFF);
                        }
                        else
                        {
                            byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(valor, CultureInfo.InvariantCulture));
                            salida.Write((ushort)texto.Length);
                            salida.Write(texto);
                        }
                    }
                }
                Terminar(salida, 0x11, 0xC1, filas);
            } while (lector.NextResult());
            Terminar(salida, lector.RecordsAffected < 0 ? 0 : 0x10, 0, Math.Max(lector.RecordsAffected, 0));
        }

        private static void Terminar(BinaryWriter salida, int estado, int comando, long filas)
        {
            salida.Write((byte)0xFD);
            salida.Write((ushort)estado);
            salida.Write((ushort)comando);
            salida.Write(filas);
        }

        /// <summary>
        /// An ERROR token of class 16, so the client raises a SqlException with the message.
        /// </summary>
        private static void Error(BinaryWriter salida, string mensaje)
        {
            byte[] texto = Encoding.Unicode.GetBytes(mensaje);
            salida.Write((byte)0xAA);
            salida.Write((ushort)(texto.Length + 14));
            salida.Write(50000);
            salida.Write(new byte[] { 1, 16 });
            salida.Write((ushort)(texto.Length / 2));
            salida.Write(texto);
            salida.Write(new byte[] { 0, 0, 0, 0, 0, 0 });
            Terminar(salida, 0x02, 0, 0);
        }
    }
}

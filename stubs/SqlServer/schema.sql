-- Tables and seed rows that the jobs read, for the SQL Server stand-in (a psql script, run by start).
-- In GruposMail and MailImpoExpo the serial Id comes last, since the INSERTs give values by position.
DROP DATABASE IF EXISTS historial WITH (FORCE);
DROP DATABASE IF EXISTS contable WITH (FORCE);
DROP DATABASE IF EXISTS seguimiento WITH (FORCE);
CREATE DATABASE historial;
CREATE DATABASE contable;
CREATE DATABASE seguimiento;

\c historial
CREATE SCHEMA dbo;
CREATE TABLE dbo.CARATULA_CARATULA (DESPACHO varchar(16) PRIMARY KEY, CUIT_IMPO_EXPO varchar(11), TIPO_IMPO_EXPO varchar(1));
INSERT INTO dbo.CARATULA_CARATULA VALUES ('26001IC04000123K', '30712345678', 'I'), ('26001EC01000456M', '20234567890', 'E');

\c contable
CREATE SCHEMA dbo;
CREATE TABLE dbo.Agentes (Generadorid int PRIMARY KEY, Nombre varchar(100), Documento_Numero varchar(11));
INSERT INTO dbo.Agentes VALUES (1, 'Importadora del Sur SA', '30712345678'), (2, 'Exportaciones Andinas SRL', '20234567890');
CREATE TABLE dbo.GruposMail (Grupo varchar(50), Id serial PRIMARY KEY);
INSERT INTO dbo.GruposMail VALUES ('Despachos'), ('Facturacion');
CREATE TABLE dbo.MailImpoExpo (IdGrupo int, Cuit varchar(11), Mail varchar(100), Id serial PRIMARY KEY);
INSERT INTO dbo.MailImpoExpo VALUES (1, '30712345678', 'compras@importadora.example'), (1, '30712345678', 'aduana@importadora.example'),
    (2, '30712345678', 'pagos@importadora.example'), (1, '20234567890', 'logistica@andinas.example');

\c seguimiento
CREATE SCHEMA dbo;
CREATE TABLE dbo.Parametros (Id int PRIMARY KEY, EmailFrom varchar(100), SmtpServer varchar(100), SmtpUsuario varchar(50), SmtpPasword varchar(50), SmtpEnableSsl int, SmtpPuerto int);
INSERT INTO dbo.Parametros VALUES (1, 'despachos@agencia.example', '127.0.0.1', 'despachos', 'clave', 0, 2525);

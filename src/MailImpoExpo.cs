/*
 * Holds one row of dbo.MailImpoExpo plus its group's name; both ids are hidden from grids that
 * honor BrowsableAttribute, leaving Grupo, Cuit and Email visible.
 */
using System.ComponentModel;

namespace Alpha.EnviarPdf
{
    public class MailImpoExpo
    {
        [Browsable(false)]
        public int IdMail { get; set; }
        [Browsable(false)]
        public int IdGrupo { get; set; }
        public string Grupo { get; set; }
        public string Cuit { get; set; }
        public string Email { get; set; }
    }
}

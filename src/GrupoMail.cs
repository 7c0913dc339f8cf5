/*
 * Holds one mail group: its Id and the Grupo column, kept as Nombre.
 */
namespace Alpha.EnviarPdf
{
    public class GrupoMail
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
    }
}

/*
 * Holds one agent row filled by ObtenerAgentes, with idAgente hidden from grids that honor
 * BrowsableAttribute.
 */
using System.ComponentModel;

namespace Alpha.EnviarPdf
{
    public class Agente
    {
        [Browsable(false)]
        public int idAgente { get; set; }
        public string Nombre { get; set; }
        public string Cuit { get; set; }
    }
}

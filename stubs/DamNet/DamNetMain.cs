// Stand-in for the maker's connection registry, which is served nowhere: it knows only the SQL
// Server stand-in on this machine (stubs/SqlServer), which takes any login.
namespace Alpha.DamNet
{
    /// <summary>
    /// Gives the connection data of a named catalog.
    /// </summary>
    public class DamNetMain
    {
        public DatosConexion getDatosConexion(string nombre)
        {
            var datos = new DatosConexion();
            datos.ConnectionStringNet = "Data Source=localhost,1433;Initial Catalog=" + nombre + ";User ID=sa;Password=sa";
            return datos;
        }
    }
}

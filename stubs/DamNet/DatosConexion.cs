// Part of the stand-in for the maker's connection registry (see DamNetMain.cs).
namespace Alpha.DamNet
{
    /// <summary>
    /// Connection data of one catalog.
    /// </summary>
    public class DatosConexion
    {
        public string ConnectionStringNet { get; set; }
    }
}

using SQLite;

namespace JalmeBex.Models
{
    /// <summary>
    /// Server endpoint; the port is stored as text, not as a number.
    /// </summary>
    public class StammServer : FelderInAllenTabellen
    {
        public string IP{ get; set; } = "192.168.1.1";
        public string Port{ get; set; } = "1001";
        public bool SocketVerbindungHalten { get; set; }

    }
}

using SQLite;
namespace JalmeBex.Models
{
    /// <summary>
    /// Sort group; Sortierung sets its order, separate from its number Nr.
    /// </summary>
    public class StammSortierGruppe : FelderInAllenTabellen
    {
        public int Nr { get; set; }

        public string Bezeichnung { get; set; } = string.Empty;
        public int Sortierung { get; set; }
    }
}

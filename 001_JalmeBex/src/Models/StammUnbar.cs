/*
 * Holds a numbered payment entry with a description, a card value and a ZahlungAufZiel flag.
 */
using SQLite;

namespace JalmeBex.Models
{
    public class StammUnbar: FelderInAllenTabellen
    {
        public int Nr { get; set; }
        public string Bezeichnung{ get; set; } = string.Empty;
        public int Karte { get; set; }
        public bool ZahlungAufZiel { get; set; }
    }
}

/*
 * A reduced key record holding only number, visibility, label and colours. The number column is
 * indexed but not unique.
 */
using SQLite;


namespace JalmeBex.Models
{
    public class StammTastenHaupt: FelderInAllenTabellen
    {
        [Indexed]
        public int Nummer { get; set; }
        public bool Sichtbar { get; set; }
        public string Beschriftung { get; set; } = string.Empty;
        public int TasteBackColor { get; set; }
        public int TasteForeColor { get; set; }
    }
}

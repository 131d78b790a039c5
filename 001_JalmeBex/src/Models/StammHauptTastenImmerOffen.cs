/*
 * Pairs a key number with a main key number; the main key number starts at -1.
 */
using SQLite;

namespace JalmeBex.Models
{
    public class StammHauptTastenImmerOffen : FelderInAllenTabellen
    {
        public int TasteNummer { get; set; }
        public int HauptTasteNummer { get;set; } = -1;
    }
}

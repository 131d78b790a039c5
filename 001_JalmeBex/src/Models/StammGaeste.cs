/*
 * Holds one guest entry with a number, name, price level and card number, plus the inherited base
 * fields.
 */
using SQLite;

namespace JalmeBex.Models
{
    public class StammGaeste : FelderInAllenTabellen
    {
        public int Nr { get; set; } 
        public string Name { get; set; } = string.Empty;
        public int Preisebene { get; set; }
        public double KundenKarteNummer { get; set; }
    }
}

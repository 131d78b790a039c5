/*
 * Holds a text and arithmetic adjustment values for an article number, with a second, separate set
 * of values for stock.
 */
using SQLite;

namespace JalmeBex.Models
{
    public class StammVorabArt: FelderInAllenTabellen
    {
        public int ArtNr { get; set; }
        public string Text { get; set; } = string.Empty;
        public bool TxtHinten { get; set; }
        public double Plus { get; set; }
        public double Minus { get; set; }
        /// <summary>
        /// Mal and Dividiert start at 1, and Plus and Minus start at 0, which are the neutral
        /// values for those operations.
        /// </summary>
        public double Mal { get; set; } = 1;
        public double Dividiert { get; set; } = 1;
        public double LagerPlus { get; set; }
        public double LagerMinus { get; set; }
        public double LagerMal { get; set; } = 1;
        public double LagerDividiert { get; set; } = 1;
    }
}

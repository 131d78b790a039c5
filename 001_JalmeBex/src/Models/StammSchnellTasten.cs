using SQLite;

namespace JalmeBex.Models
{
    /// <summary>
    /// Describes one quick key: number, visibility, label, font style flags, integer colours, size,
    /// an article number and type, and a Bonsperre flag.
    /// </summary>
    public class StammSchnellTasten:FelderInAllenTabellen
    {
        [Indexed]
        public int Nummer { get; set; }
        public bool Sichtbar { get; set; }
        public string Beschriftung { get; set; } = string.Empty;
        public bool FBold { get; set; }
        public bool FItalic { get; set; }
        public bool FStrike { get; set; }
        public bool FUnderline { get; set; }
        public int TasteBackColor { get; set; }
        public int TasteForeColor { get; set; }
        /// <summary>
        /// Width and height start at 1, so a new key spans one unit in each direction.
        /// </summary>
        public int Breite { get; set; } = 1;
        public int Hoehe { get; set; } = 1;
        public int ArtNr { get; set; }
        public int ArtType { get; set; } 

        public bool Bonsperre { get; set; }

    }
}

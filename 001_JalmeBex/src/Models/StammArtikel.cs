/*
 * Describes an article as a SQLite-net table row, alongside whatever FelderInAllenTabellen adds.
 * The unmarked properties are columns: text, ten price levels, ten Zub strings, group, printers,
 * flags, scanner codes and side-dish limits. The [Ignore] properties are not stored and only hold
 * values set in memory, so every loaded row starts with their initializer values. Only Menge and
 * BonInfoArt raise PropertyChanged, so bound views follow just those two.
 */
using SQLite;
using System.ComponentModel;


namespace JalmeBex.Models
{
    public class StammArtikel : FelderInAllenTabellen, INotifyPropertyChanged
    {
        private int _Menge;
        private bool _BonInfoArt;

        /// <summary>
        /// Creates a non-unique index on Nr, which speeds lookups by Nr but does not stop duplicate
        /// numbers.
        /// </summary>
        [Indexed]
        public int Nr { get; set; }
        public string ArtText { get; set; } = string.Empty;
        public double ArtPreis1 { get; set; }
        public double ArtPreis2 { get; set; }
        public double ArtPreis3 { get; set; }
        public double ArtPreis4 { get; set; }
        public double ArtPreis5 { get; set; }
        public double ArtPreis6 { get; set; }
        public double ArtPreis7 { get; set; }
        public double ArtPreis8 { get; set; }
        public double ArtPreis9 { get; set; }
        public double ArtPreis10 { get; set; }
        public string Zub0 { get; set; } = string.Empty;
        public string Zub1 { get; set; } = string.Empty;
        public string Zub2 { get; set; } = string.Empty;
        public string Zub3 { get; set; } = string.Empty;
        public string Zub4 { get; set; } = string.Empty;
        public string Zub5 { get; set; } = string.Empty;
        public string Zub6 { get; set; } = string.Empty;
        public string Zub7 { get; set; } = string.Empty;
        public string Zub8 { get; set; } = string.Empty;
        public string Zub9 { get; set; } = string.Empty;
        public int ArtWG { get; set; }
        public int ArtDrucker1 { get; set; }
        public int ArtDrucker2 { get; set; }
        public bool FreiPreis { get; set; }
        public bool FreiText { get; set; }
        public int ServierReihenfolge { get; set; }
        public bool ZubereitungsArten { get; set; }
        public int SortierGruppe { get; set; }
        public int BeilagenGruppe { get; set; }
        public bool Kredit { get; set; }
        public bool SchankArt { get; set; }
        public bool Lager { get; set; }
        public bool DurchlaufendeNummer { get; set; }
        public bool BonierSperre { get; set; }
        public bool GewichtsEingabe { get; set; }
        public string Scanner1 { get; set; } = string.Empty;
        public string Scanner2 { get; set; } = string.Empty;

        public int BeilagenLimit { get; set; }
        public int BeilagenMinimum { get; set; }

        /// <summary>
        /// Not stored, so each instance, whether loaded or new, begins at level 1 until it is set.
        /// </summary>
        [Ignore]
        public int PreisEbene { get; set; } = 1;
        /// <summary>
        /// Values below 1 become 1 unless BonInfoArt or Global.Storno is true when the setter runs.
        /// With both false, 0 becomes 1; with Global.Storno true, -2 stays -2. Set BonInfoArt or
        /// Global.Storno before Menge, because changing them later does not revisit the stored
        /// value. PropertyChanged fires even when the value is unchanged.
        /// </summary>
        [Ignore]
        public int Menge
        {
            get { return _Menge; }
            set
            {
                _Menge = value;
                if (_Menge < 1 && !BonInfoArt && !Global.Storno)
                    _Menge = 1;
                OnPropertyChanged("Menge");
            }
        }
        [Ignore]
        public double PreisBonieren { get; set; }
        [Ignore]
        public double Tisch { get; set; }
        [Ignore]
        public int Wo { get; set; }
        [Ignore]
        public int Bewegungsart { get; set; }
        [Ignore]
        public int Bediener { get; set; }
        [Ignore]
        public string WerWoText { get; set; } = string.Empty;
        [Ignore]
        public int BeilagenNummer { get; set; }
        [Ignore]
        public bool AnKasseGesendet { get; set; }
        [Ignore]
        public string ZubereitungsText { get; set; } = string.Empty;
        [Ignore]
        public bool DarfBoniertWerden { get; set; }
        [Ignore]
        public double LagerPlus { get; set; }
        [Ignore]
        public double LagerMinus { get; set; }
        /// <summary>
        /// LagerDiv and LagerMal start at 1 rather than 0 on every instance, since they are not
        /// stored.
        /// </summary>
        [Ignore]
        public double LagerDiv { get; set; } = 1;
        [Ignore]
        public double LagerMal { get; set; } = 1;
        /// <summary>
        /// The setter only stores and notifies; it does not re-apply the Menge floor.
        /// </summary>
        [Ignore]
        public bool BonInfoArt
        {
            get { return _BonInfoArt; }
            set
            {
                _BonInfoArt = value;
                OnPropertyChanged("BonInfoArt");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

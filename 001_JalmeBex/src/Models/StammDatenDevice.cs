/*
 * Holds one device's settings as a row of the SQLite table StammDatenDevice, together with the
 * fields inherited from FelderInAllenTabellen. The initial values written here are what a newly
 * constructed object carries.
 */
using SQLite;

namespace JalmeBex.Models
{
    /// <summary>
    /// The table name is set explicitly, so renaming the class does not change the table it maps
    /// to.
    /// </summary>
    [Table("StammDatenDevice")]
    public class StammDatenDevice: FelderInAllenTabellen
    {
        /// <summary>
        /// Starts as an empty string rather than null, so string calls on a fresh object need no
        /// null check.
        /// </summary>
        public string SN_Geraet { get; set; } = string.Empty;
        public int SN_Geraet_Negativ_Geprueft { get; set; }
        public int StandardRaumNummer { get; set; }
        public int RechnungDruckerNummer { get; set; } = -1; // -1 = Standartdrucker
        /// <summary>
        /// All three timing settings start at 1, the smallest of the values listed in their
        /// comments.
        /// </summary>
        public int TischlisteImHintergrundLaden { get; set; } = 1;        // in Sekunden 1,3,5,10 oder 30 sek
        public int TischlisteWarungOrangeNach { get; set; } = 1;       // in Sekunden 1,3,5,10 oder 30 sek
        public int TischlisteWarungRotNach { get; set; } = 1;          // in Sekunden 1,3,5,10 oder 30 sek
        public bool RechnungUnbareSummenNachfragen { get; set; }
        public bool RechnungSummenanzeigeNichtDerhen { get; set; }
        public bool BonierenHauptTastenImmerOffenAnzeigen { get; set; }
        public bool BonierungenMitRechnungAbschliessen { get; set; }
        public bool ArtikelAutomatischImHintergrundBomieren { get; set; } = true;
        public bool NurBeiBestehenderVerbindungInsBonieren { get; set; } = true;
        public int AnzeigeTastenHeightProzent { get; set; } = 100;
        public int AnzeigeHaupTastenReihen { get; set; } = 4;
        public bool QuerformatSchnelltastenZeigen { get; set; } = true;
        public bool Balance { get; set; }
        // Rev- und Tischzwang ist auf der Kasse aber nicht am Device
        public bool RevierZwag { get; set; } = true;
        public bool TischZwang { get; set; } = true;
        public bool TischVonAnderenKellnerBelegtFragen { get; set; } = true;
        public double TischplanScaleFactorProzent { get; set; } = 50.00;
        public bool AnocierbonAufRechnungsdrucker { get; set; }

        public bool AndroidScrollenBeiBonieren { get; set; }
        public bool AndroidToolbarPlacementBottom { get; set; }
    }
}

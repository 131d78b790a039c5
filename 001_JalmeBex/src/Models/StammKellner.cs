/*
 * Holds one waiter record: a number, a default table, names and a password. These are followed by
 * flat runs of boolean permission and price switches, a BWArt value with flags BW0 to BW20, and
 * six RevMin/RevMax pairs. Each numbered option is its own column rather than a collection, so
 * adding an option means adding a property.
 */
using SQLite;

namespace JalmeBex.Models
{
    public class StammKellner:  FelderInAllenTabellen
    {
        /// <summary>
        /// Indexed so that lookups by number avoid a full table scan. The index does not make
        /// numbers unique.
        /// </summary>
        [Indexed]
        public int Nummer { get; set; }
        public int VorgabeTisch { get; set; }
        public string Name { get; set; } = string.Empty;
        public string AnzeigeName { get; set; } = string.Empty;
        public string Passwort { get; set; } = string.Empty;
        public bool Storno { get; set; } 
        public bool Rechnung { get; set; } 
        public bool ZWRechnung { get; set; } 
        public bool Transfer { get; set; } 
        public bool Zimmer { get; set; } 
        public bool Gast { get; set; } 
        public bool RechWiederholen { get; set; } 
        public bool TischReaktivieren { get; set; } 
        public bool PreiseUmschalten { get; set; } 
        /// <summary>
        /// Preis1Umschalten, BW0 and Bonieren start as true, so a new record has these switched on.
        /// Every other flag starts as false.
        /// </summary>
        public bool Preis1Umschalten { get; set; } = true;
        public bool Pr2 { get; set; } 
        public bool Pr3 { get; set; } 
        public bool Preis2Umschalten { get; set; } 
        public bool Preis3Umschalten { get; set; } 
        public bool Preis4Umschalten { get; set; } 
        public bool Preis5Umschalten { get; set; } 
        public bool Preis6Umschalten { get; set; } 
        public bool Preis7Umschalten { get; set; } 
        public bool Preis8Umschalten { get; set; } 
        public bool Preis9Umschalten { get; set; } 
        public bool Preis10Umschalten { get; set; } 
        public bool PreiseUeberschreiben { get; set; } 
        public int BWArt { get; set; } 
        public bool BW0 { get; set; } = true;
        public bool BW1 { get; set; } 
        public bool BW2 { get; set; } 
        public bool BW3 { get; set; } 
        public bool BW4 { get; set; } 
        public bool BW5 { get; set; } 
        public bool BW6 { get; set; } 
        public bool BW7 { get; set; } 
        public bool BW8 { get; set; } 
        public bool BW9 { get; set; } 
        public bool BW10 { get; set; } 
        public bool BW11 { get; set; } 
        public bool BW12 { get; set; } 
        public bool BW13 { get; set; } 
        public bool BW14 { get; set; } 
        public bool BW15 { get; set; } 
        public bool BW16 { get; set; } 
        public bool BW17 { get; set; } 
        public bool BW18 { get; set; } 
        public bool BW19 { get; set; } 
        public bool BW20 { get; set; } 
        public bool KellnerReviere { get; set; } 
        /// <summary>
        /// RevMin1 to RevMin6 and RevMax1 to RevMax6 match up by their trailing digit, giving six
        /// min/max pairs.
        /// </summary>
        public int RevMin1 { get; set; } 
        public int RevMin2 { get; set; } 
        public int RevMin3 { get; set; } 
        public int RevMin4 { get; set; } 
        public int RevMin5 { get; set; } 
        public int RevMin6 { get; set; } 
        public int RevMax1 { get; set; } 
        public int RevMax2 { get; set; } 
        public int RevMax3 { get; set; } 
        public int RevMax4 { get; set; } 
        public int RevMax5 { get; set; } 
        public int RevMax6 { get; set; } 
        public bool Stammdaten { get; set; } 
        public bool StammdatenFunk { get; set; } 
        public bool StammdatenGeraet { get; set; } 

        public bool JalmeBexBeenden { get; set; } 
        public bool Bonieren { get; set; } = true;
    }
}

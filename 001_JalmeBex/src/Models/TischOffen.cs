/*
 * Describes an open table shown in a list. Its button text depends on the global Storno flag.
 */
namespace JalmeBex.Models
{
    public class TischOffen
    {
        public int Bediener { get; set; }
        public double Nummer { get; set; }
        public int Wo { get; set; } // Revier
        public string Bezeichnung{ get; set; }
        public double Betrag{ get; set; }

        /// <summary>
        /// Computed on every read, so the text follows Global.Storno: true gives "STORNO" and
        /// anything else gives "Rechnung".
        /// </summary>
        public string ButtonListRechnungText
        {
            get 
            { 
            if(Global.Storno == true)
                {
                    return "STORNO";
                }
                else
                {
                    return "Rechnung";
                }
            }
        }
    }
}

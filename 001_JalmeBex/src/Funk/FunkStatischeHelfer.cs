namespace JalmeBex.Funk
{
    /// <summary>
    /// Static flags shared between the background connection and the UI.
    /// </summary>
    class FunkStatischeHelfer
    {
        // die Main-Activity legt die verbindung verbindungLauft, bei UI-Aktionen wird der connect Timer gestoppt. Wenn connect noch lauft versucht der der in der UI den connect nochmal zu starten, was zu NullReferenceEx auf typischen Lenovoh Tablets führte
        public static bool ZurAntenneHaltenAbgebrochen = false;
        public static bool VerbindenLauft = false;
        /// <summary>
        /// True while a transfer runs, so connection errors are logged more.
        /// </summary>
        public static bool UebertragungLauft = false; // dadurch werden verbindungsfehler aggreessiver geloggt
    }
}

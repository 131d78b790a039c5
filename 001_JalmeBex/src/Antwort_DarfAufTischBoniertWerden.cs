namespace JalmeBex
{
    /// <summary>
    /// Antwort von Global.DarfAufTischBoniertWerden: Erlaubt mit NachfrageErforderlich heißt vorher
    /// nachfragen, AntwortText ist die Meldung für den Bediener.
    /// </summary>
    public class Antwort_DarfAufTischBoniertWerden
    {
        public bool Erlaubt { get; set; }
        public bool NachfrageErforderlich { get; set; }
        public string AntwortText { get; set; } = string.Empty;
    }
}

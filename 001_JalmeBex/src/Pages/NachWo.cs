/*
 * Plain data holder pairing a number, defaulting to 1, with a label.
 */
namespace JalmeBex.Pages
{
    internal class NachWo
    {
        public int Nummer { get; set; } = 1;
        public string Bezeichnung { get; set; } = string.Empty;
    }
}

/*
 * Holds a numbered printer entry with its description.
 */
using SQLite;
namespace JalmeBex.Models
{
    public class StammRechnungsDrucker : FelderInAllenTabellen
    {
        public int Nr { get; set; }
        public string Bezeichnung { get; set; } = string.Empty;
    }
}

/*
 * Holds a table number, stored as a double, and its description.
 */
using SQLite;

namespace JalmeBex.Models
{
    public class StammTische : FelderInAllenTabellen
    {
        public double Nr { get; set; }
        public string Bezeichnung { get; set; } = string.Empty;
    }
}

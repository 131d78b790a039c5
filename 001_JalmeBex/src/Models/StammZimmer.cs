using SQLite;

namespace JalmeBex.Models
{
    /// <summary>
    /// Room number is a double, like the table numbers.
    /// </summary>
    public class StammZimmer: FelderInAllenTabellen
    {
        public double Nr { get; set; }
        public string Bezeichnung { get; set; } = string.Empty;
    }
}

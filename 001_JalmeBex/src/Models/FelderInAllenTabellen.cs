/*
 * Base class that gives each derived table model an auto-incremented SQLite primary key.
 */
using SQLite;

namespace JalmeBex.Models
{
    public class FelderInAllenTabellen
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }
}

/*
 * Names a plan room by number and keeps the path to its graphic.
 */
using SQLite;
namespace JalmeBex.Models
{
    public class StammTischPlanRaum: FelderInAllenTabellen
    {
        public int Nr { get; set; }
        public string Name { get; set; } = string.Empty;
        public string GrafikPfad { get; set; } = string.Empty;
    }
}

/*
 * Holds a numeric Nr and a Bezeichnung text, without the inherited Id.
 */
namespace JalmeBex.Models
{
    public class BonierenTischGastZimmer
    {
        public double Nr { get; set; }
        public string Bezeichnung { get; set; } = string.Empty;
    }
}

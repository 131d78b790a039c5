/*
 * Table model with Nr, Bezeichnung and a ZahlEingeben flag that defaults to false, keyed by the
 * inherited Id.
 */
namespace JalmeBex.Models
{
    public class StammBonInfoArt : FelderInAllenTabellen
    {
        public int Nr { get; set; }
        public bool ZahlEingeben { get; set; }
        public string Bezeichnung { get; set; } = string.Empty;
    }
}

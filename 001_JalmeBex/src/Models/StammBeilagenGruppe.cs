/*
 * Table model that stores Nr and Bezeichnung, plus SummeNichKleinerNull, which starts as true.
 */
namespace JalmeBex.Models
{
    public class StammBeilagenGruppe : FelderInAllenTabellen
    {
        public int Nr { get; set; }
        public string Bezeichnung { get; set; } = string.Empty;
        public bool SummeNichKleinerNull { get; set; } = true;
    }
}

// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex { public class VM_Bonieren { public ObservableCollection<StammArtikel> ArtikelAnzeigen {get;set;} = new ObservableCollection<StammArtikel>(); public int Bediener {get;set;} public string BedienerText {get;set;} public string WerWoText {get;set;} public double WerWoTisch {get;set;} public int WerWoWo {get;set;} } }

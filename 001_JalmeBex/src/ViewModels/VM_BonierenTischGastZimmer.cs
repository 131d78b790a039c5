// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex.ViewModels { public class VM_BonierenTischGastZimmer { public VM_BonierenTischGastZimmer(int i){} public ObservableCollection<Models.BonierenTischGastZimmer> TGZAnzeigen {get;set;} public bool EingabeBeendet {get;set;} public string TextAngemeldet {get;set;} public double TischAngemeldet {get;set;} public int WoAngemeldet {get;set;} } }

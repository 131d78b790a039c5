// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex { public class VM_BonierenOffen { public static List<TischOffen> TischOffenAlle = new List<TischOffen>(); public static event System.EventHandler<List<TischOffen>> TischZimmerGastOffenCangedEvent; public bool AlleTimerStop {get;set;} public bool IsRefreshing {get;set;} public bool OffenLesenErzwingen {get;set;} public int TischZimmerGast {get;set;} public ObservableCollection<TischOffen> TischOffenAnzeigen {get;set;} = new ObservableCollection<TischOffen>(); public Task ImHintergrundLesen() => Task.CompletedTask; } }

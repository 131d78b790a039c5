// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex.ViewModels { public class VM_RechnungSchreiben { public double RechnungTisch {get;set;} public int RechnungWo {get;set;} public string RechnungWerWoText {get;set;} public double RechnungSumme {get;set;} public double RechnungSummeUmgebucht {get;set;} public int DetUnbar1 {get;set;} public int DetUnbar2 {get;set;} public double DetUnbarBetrag1 {get;set;} public double DetUnbarBetrag2 {get;set;} public string DetUnbarBetrag1Text {get;set;} public string DetUnbarBetrag2Text {get;set;} public string DetUnbarText1 {get;set;} public string DetUnbarText2 {get;set;} public ObservableCollection<DatenTisch> DatenTischAnzeigen {get;set;} = new ObservableCollection<DatenTisch>(); public bool UI_Ferigegeben {get;set;} public bool ToolsVisible {get;set;} } }

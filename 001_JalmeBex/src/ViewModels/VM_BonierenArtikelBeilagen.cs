// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex.ViewModels { public class VM_BonierenArtikelBeilagen { public StammBeilagenGruppe BeilagenGruppe {get;set;} public StammArtikel ArtikelZurBeilage {get;set;} public void BeilagenRaussuchen(){} public ObservableCollection<StammBeilagen> BeilagenAusgesucht {get;set;} public double PreisAnzeigen {get;set;} public bool BeilagenMinimumErreicht {get;set;} public void Plus(StammBeilagen b){} public void Minus(StammBeilagen b){} } }

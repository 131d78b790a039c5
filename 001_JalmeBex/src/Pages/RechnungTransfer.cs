// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex.Pages { public class RechnungTransfer : Xamarin.Forms.ContentPage { public RechnungTransfer(double t, int w, double b, List<DatenTisch> a){} public bool SeiteOffen {get;set;} } }

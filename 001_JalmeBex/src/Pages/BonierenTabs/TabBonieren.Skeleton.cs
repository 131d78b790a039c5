// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex.Pages.BonierenTabs { public partial class TabBonieren { int AnzahlDerGesperrtenArtikel; void ButtonTaste_Clicked(object s, System.EventArgs e){} void TastenClose_Clicked(object s, System.EventArgs e){} void BonierenButton_ClickedAsync(object s, System.EventArgs e){} void Plus_Clicked(object s, System.EventArgs e){} void Minus_Clicked(object s, System.EventArgs e){} void Menue_Clicked(object s, System.EventArgs e){} } }

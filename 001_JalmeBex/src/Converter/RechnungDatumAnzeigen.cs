// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex.Converter { public class RechnungDatumAnzeigen : Xamarin.Forms.IValueConverter { public object Convert(object v, System.Type t, object p, System.Globalization.CultureInfo c) => null; public object ConvertBack(object v, System.Type t, object p, System.Globalization.CultureInfo c) => null; } }

/*
 * Tells a binding whether a boxed double amount is non-zero. Null and other boxed types, such as
 * int or decimal, fail the unboxing cast and give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalmeBex.Converter
{
	public class RechnungUngleichNull : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// Betrag ungleich 0 wird angezeigt
				return (double)value != 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

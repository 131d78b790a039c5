/*
 * Formats a bound double as currency in the current culture, not the culture argument; any
 * non-double input gives an empty string, and converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalmeBex.Converter
{
	public class ToCurrenyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return $"{(double)value:C}";
			}
			catch (Exception)
			{
				return "";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

/*
 * Formats a boxed DateTime for display as day.month.year hours:minutes, or as an empty string when
 * the value cannot be converted. ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalmeBex.Converter
{
	public class RechnungDatumAnzeigen : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The cast throws for null or for anything that is not a boxed DateTime, and the catch
			// turns that into an empty label. The format ignores the culture argument.
			try
			{
				// Datum der Bonierrunde als Text
				return $"{(DateTime)value:dd.MM.yyyy HH:mm}";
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

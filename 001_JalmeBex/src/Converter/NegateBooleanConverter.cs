/*
 * Inverts a bound boolean in both directions; any value that is not a boolean, null included,
 * falls into the catch and yields true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalmeBex.Converter
{
	public class NegateBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return !(bool)value;
			}
			catch (Exception)
			{
				return true;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return !(bool)value;
			}
			catch (Exception)
			{
				return true;
			}
		}
	}
}

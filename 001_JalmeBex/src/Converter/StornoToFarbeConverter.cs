/*
 * Colours a quantity for display: a negative boxed int uses the application's "Selbevik_Rot"
 * resource and everything else is black. ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalmeBex.Converter
{
	public class StornoToFarbeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Any exception falls back to black. This covers a value that is not a boxed int and a
			// missing colour resource.
			try
			{
				// Negative Menge (Storno) rot, sonst schwarz
				if ((int)value < 0)
				{
					return (Color)Application.Current.Resources["Selbevik_Rot"];
				}
				return Color.Black;
			}
			catch (Exception)
			{
				return Color.Black;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

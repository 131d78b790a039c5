/*
 * Maps a side dish's selection state to a label for one-way bindings: boxed 1 gives "mit", 2 gives
 * "ohne", and 0, null or any non-int value gives an empty string. ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalmeBex.Converter
{
	public class BeilagenAusgesuchtToTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// StammBeilagen.Ausgesucht: 1 ausgewählt, 2 abgewählt, sonst unverändert
			switch (value as int?)
			{
				case 1:
					return "mit";
				case 2:
					return "ohne";
				default:
					return string.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

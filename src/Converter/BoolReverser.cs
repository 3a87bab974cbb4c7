/*
 * Negates a bound bool in one direction only. Null, UnsetValue or a non-bool yields false, not
 * true, so a missing value and a true value give the same result.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class BoolReverser : IValueConverter
    {
		public static BoolReverser Instance = new BoolReverser();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value != null && value != DependencyProperty.UnsetValue && value is bool))
			{
				return false;
			}

			return !(bool)value;
		}
		
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

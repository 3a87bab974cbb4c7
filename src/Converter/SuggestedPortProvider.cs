/*
 * Passes the bound int, or 8080 when nothing is bound, to NetworkPortIP.GetAvailablePort and
 * returns its result. Negative input is made positive first, so -8080 acts as 8080. int.MinValue
 * makes Math.Abs throw OverflowException.
 */
using Prism.Setup.UX.CheckUp.Network;
using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class SuggestedPortProvider : IValueConverter
    {
		public static SuggestedPortProvider Instance = new SuggestedPortProvider();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value == DependencyProperty.UnsetValue)
			{
				value = 8080;
			}

			return NetworkPortIP.GetAvailablePort(Math.Abs((int)value));
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}

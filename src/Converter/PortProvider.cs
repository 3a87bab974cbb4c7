/*
 * Converts between an int port and its text. Ports of 0 or below display as an empty string, and
 * blank or non-integer text converts back to INVALID (-1). IsValid accepts only positive numbers.
 */
using Prism.Setup.UX.CheckUp.Network;
using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class PortProvider : IValueConverter
    {
		public static PortProvider Instance = new PortProvider();

		public const int INVALID = -1;
		public bool IsValid(int port)
		{
			return port != INVALID && port > 0;
		}
		public bool IsInvalid(int port)
		{
			return (!IsValid(port));
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The bound value must be a boxed int; any other type makes this cast throw
			// InvalidCastException.
			if (!(value != null && value != DependencyProperty.UnsetValue) || (int)value <= 0)
			{
				return string.Empty;
			}

			return value.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value != null && value != DependencyProperty.UnsetValue) || string.IsNullOrWhiteSpace(value.ToString()))
			{
				return INVALID;
			}

			int port = INVALID;
			if (!int.TryParse(value.ToString(), out port))
			{
				return INVALID;
			}

			return port;
		}
	}
}

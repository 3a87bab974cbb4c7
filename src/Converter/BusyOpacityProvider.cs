using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    /// <summary>
    /// Opacity while busy: 1.0 when not busy, otherwise the converter parameter parsed as a double.
    /// </summary>
    public class BusyOpacityProvider : IValueConverter
    {
		public static BusyOpacityProvider Instance = new BusyOpacityProvider();
		
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value != null && value != DependencyProperty.UnsetValue && value is bool) || (!(bool)value))
			{
				return 1.0;
			}
			else
			{
				double result = 1.0;
				// A missing or unparsable parameter falls back to 1.0, so the element stays fully
				// opaque. The parameter is written in XAML, so it is read with the invariant culture.
				if (parameter != null && double.TryParse(parameter.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
				{
					return result;
				}
				return 1.0;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

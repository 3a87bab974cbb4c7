/*
 * Returns the bound double unless a bound Visibility is Collapsed or Hidden, in which case it
 * returns 0.0. Exactly two values are expected; any other count, or a null or unset entry, also
 * gives 0.0.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class PivotImageBottomProvider : IMultiValueConverter
    {
        public static PivotImageBottomProvider Instance = new PivotImageBottomProvider();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(values != null && values != DependencyProperty.UnsetValue && values.Length == 2) || values.Any(v => v == null || v == DependencyProperty.UnsetValue))
            {
                return 0.0;
            }

            // If no double is bound, FirstOrDefault gives 0.0. If no Visibility is bound, it gives
            // Visible, the enum's zero value, so the size is returned.
            var size = values.OfType<double>().FirstOrDefault();
            var visibility = values.OfType<Visibility>().FirstOrDefault();

            if (visibility == Visibility.Collapsed || visibility == Visibility.Hidden)
            {
                return 0.0;
            }

            return size;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

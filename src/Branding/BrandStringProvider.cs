using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Prism.Setup.UX.Branding
{
    /// <summary>
    /// A multi-value string formatter: the first value is the resource text, the others fill its
    /// format items through BrandTools.Convert.
    /// </summary>
    public class BrandStringProvider : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 1 || !(values[0] is string)) return string.Empty;
            return BrandTools.Convert((string)values[0], values.Skip(1).ToArray());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

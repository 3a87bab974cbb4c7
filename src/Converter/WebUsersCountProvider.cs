/*
 * Formats a web user count with the localized summary_webcount_format text, but only for counts of
 * 2 or more. Counts below 2 and non-int input give null.
 */
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.ViewModel;
using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class WebUsersCountProvider : IValueConverter
    {
		public static WebUsersCountProvider Instance = new WebUsersCountProvider();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value != null && value != DependencyProperty.UnsetValue) || !(value is int))
			{
				return null;
			}

			var count = (int)value;

			if (count < 2)
			{
				return null;
			}

			// The count is turned into text before formatting, so a count of 5 reaches the format
			// as "5".
			return string.Format(License.summary_webcount_format, count.ToString());
		}


		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

/*
 * Turns a SummaryViewModel.LicenseTypes value into localized text: Trial gets the trial label and
 * every other enum value gets the commercial one. Null, UnsetValue and values of other types are
 * returned unchanged.
 */
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.ViewModel;
using System;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class LicenseTypeProvider : IValueConverter
    {
		public static LicenseTypeProvider Instance = new LicenseTypeProvider();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value != null && value != DependencyProperty.UnsetValue) || !(value is SummaryViewModel.LicenseTypes))
			{
				// Returning the input unchanged means UnsetValue still reaches the binding as
				// UnsetValue.
				return value;
			}

			var type = (SummaryViewModel.LicenseTypes)value;

			if (type == SummaryViewModel.LicenseTypes.Trial)
			{
				return License.summary_type_trial;
			}

			return License.summary_type_commercial;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

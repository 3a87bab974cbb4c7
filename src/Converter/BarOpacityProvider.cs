/*
 * Computes an opacity from the first InstallationViewModel found among the bound values. The
 * result is 0.3 when the state is Cancel, or when it is Applying while a process is running. Every
 * other case gives 1.0, including a null array or no view model being bound.
 */
using Prism.Setup.UX.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class BarOpacityProvider : IMultiValueConverter
    {
		public static BarOpacityProvider Instance = new BarOpacityProvider();

		public const double OPAC = 0.3;
		public const double DEFAULT = 1.0;

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values == null || values == DependencyProperty.UnsetValue)
			{
				return DEFAULT;
			}

			var ivm = values.OfType<InstallationViewModel>().FirstOrDefault();

			if (ivm == null)
			{
				return DEFAULT;
			}

			// Applying alone is not enough: with IsProcessRunning false the bar stays at full
			// opacity.
			if (ivm.State == InstallationState.Cancel || (ivm.State == InstallationState.Applying && ivm.IsProcessRunning))
			{
				return OPAC;
			}

			return DEFAULT;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

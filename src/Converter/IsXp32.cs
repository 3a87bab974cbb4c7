/*
 * Yields true only on 32-bit Windows XP or older, and only when no bound bool is false. Non-bool
 * values are ignored, so with no bools bound the OS check alone decides. ConvertBack returns the
 * incoming value for every source.
 */
using Prism.Setup.UX.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class IsXp32 : IMultiValueConverter
    {
		public static IsXp32 Instance = new IsXp32();

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!InstallationViewModel.IsWinXPOrLower() || Environment.Is64BitOperatingSystem)
			{
				return false;
			}

			if (values.OfType<bool>().Any(b => !b))
			{
				return false;
			}

			return true;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return Array.ConvertAll(targetTypes, t => value);
		}
	}
}

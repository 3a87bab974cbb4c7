/*
 * Returns true only for a NewUser registration with every bound bool true, when the first bound
 * string is non-blank but shorter than 8 characters. Blank text, another registration state or any
 * false bool gives false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Setup.UX.ViewModel;

namespace Prism.Setup.UX.Converter
{
    public class NewPasswordValidator : IMultiValueConverter
    {
		public static NewPasswordValidator Instance = new NewPasswordValidator();

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// With no RegistrationState bound, the left clause is already true and short-circuits,
			// so First() never runs on an empty sequence.
			if (!(values != null && values != DependencyProperty.UnsetValue && values.OfType<string>().Count() != 0 && values.OfType<bool>().Count() != 0 && !values.OfType<bool>().Any(b => !b) && values.OfType<RegistrationState>().Count() != 0) || values.OfType<RegistrationState>().First() != RegistrationState.NewUser)
			{
				return false;
			}

			var result = values.OfType<string>().First();

			if (string.IsNullOrWhiteSpace(result))
			{
				return false;
			}

			if (result.Length < 8)
			{
				return true;
			}

			return false;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

/*
 * Returns true only when the registration state is NewUser, at least one bool is bound and every
 * bool is true, and the first bound string is non-blank yet fails EmailValidator.IsMailValid.
 * Blank text gives false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Setup.UX.ViewModel;
using Prism.Setup.UX.Validators;

namespace Prism.Setup.UX.Converter
{
    public class NewEmailValidator : IMultiValueConverter
    {
		public static NewEmailValidator Instance = new NewEmailValidator();

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// With no RegistrationState bound, the left clause is true and short-circuits, so
			// First() is never called on an empty sequence.
			if (!(values != null && values != DependencyProperty.UnsetValue && values.OfType<string>().Count() != 0 && values.OfType<bool>().Count() != 0 && !values.OfType<bool>().Any(b => !b) && values.OfType<RegistrationState>().Count() != 0) || values.OfType<RegistrationState>().First() != RegistrationState.NewUser)
			{
				return false;
			}

			if (values.OfType<bool>().Any(b => !b))
			{
				return false;
			}

			string result = values.OfType<string>().First();

			return !string.IsNullOrWhiteSpace(result) && !EmailValidator.IsMailValid(result);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

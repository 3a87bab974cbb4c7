/*
 * Checks the retype-password field of a LicenseViewModel, with the output shape set by the mode.
 * IsOpen gives true when there is a problem and false otherwise; Error gives a localized message
 * or an empty string. The check runs only when every bound bool is true, the state is NewUser, the
 * password has at least 8 characters and the retype field is not blank.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.ViewModel;

namespace Prism.Setup.UX.Converter
{
    public class RetypePasswordValidator : IMultiValueConverter
    {
		public static RetypePasswordValidator ErrorInstance = new RetypePasswordValidator(Modes.Error);
		public static RetypePasswordValidator IsOpenInstance = new RetypePasswordValidator(Modes.IsOpen);

		public enum Modes
		{
			Error,
			IsOpen,
		}

		private Modes _mode;

		public RetypePasswordValidator(Modes mode)
		{
			Mode = mode;
		}

		public Modes Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		public object GetSuccessResult()
		{
			if (Mode == Modes.IsOpen)
			{
				return false;
			}
			else
			{
				return string.Empty;
			}
		}

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(values != null && values != DependencyProperty.UnsetValue && values.OfType<LicenseViewModel>().Count() != 0 && values.OfType<bool>().Count() != 0) || values.OfType<bool>().Any(b => !b))
			{
				return GetSuccessResult();
			}

			var vm = values.OfType<LicenseViewModel>().First();

			if (!(vm.LicenseRegistrationState == RegistrationState.NewUser && !string.IsNullOrWhiteSpace(vm.Password) && vm.Password.Length >= 8) || string.IsNullOrWhiteSpace(vm.RetypePassword))
			{
				return GetSuccessResult();
			}

			// Length is checked before equality, so a 5-character retype against an 8-character
			// password gets the length message, not the mismatch message.
			if (vm.RetypePassword.Length < 8)
			{
				if (Mode == Modes.IsOpen)
				{
					return true;
				}
				else
				{
					return Validation.error_passwordLength;
				}
			}

			if (vm.RetypePassword != vm.Password)
			{
				if (Mode == Modes.IsOpen)
				{
					return true;
				}
				else
				{
					return Validation.error_passwordNotMuch;
				}
			}

			return GetSuccessResult();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

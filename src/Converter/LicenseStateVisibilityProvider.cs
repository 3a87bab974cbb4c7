/*
 * Shows or hides an element depending on the registration step. Convert tests the bound
 * RegistrationState against a mask of states given at construction and returns Visible when the
 * two share any bit, otherwise Collapsed. The three static instances provide ready masks for use
 * from XAML, ranging from Summary alone up to four combined states.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Prism.Setup.UX.Converter
{
    public class LicenseStateVisibilityProvider : IValueConverter
    {
        public static LicenseStateVisibilityProvider SummaryInstance = new LicenseStateVisibilityProvider(ViewModel.RegistrationState.Summary);

        /// <summary>
        /// ActivationInstance covers the same states as ActivationBackInstance plus Consent. With a
        /// bound value of Consent alone, this instance gives Visible while ActivationBackInstance
        /// gives Collapsed.
        /// </summary>
        public static LicenseStateVisibilityProvider ActivationInstance = new LicenseStateVisibilityProvider(ViewModel.RegistrationState.ExpiredMessage | ViewModel.RegistrationState.Message | ViewModel.RegistrationState.Back | ViewModel.RegistrationState.Consent);
        public static LicenseStateVisibilityProvider ActivationBackInstance = new LicenseStateVisibilityProvider(ViewModel.RegistrationState.ExpiredMessage | ViewModel.RegistrationState.Message | ViewModel.RegistrationState.Back);


        /// <summary>
        /// Set only through the State property; the constructor also sets it through State.
        /// </summary>
        ViewModel.RegistrationState _state;
        public LicenseStateVisibilityProvider(ViewModel.RegistrationState state)
        {
            State = state;
        }

        public ViewModel.RegistrationState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || value == DependencyProperty.UnsetValue || value is ViewModel.RegistrationState == false)
            {
                return Visibility.Collapsed;
            }

            ViewModel.RegistrationState vmState = (ViewModel.RegistrationState)value;

            // Any shared bit is enough. If the enum's members are distinct bits and State is
            // ExpiredMessage | Message | Back, then a value of Back gives Visible. A value whose
            // bits overlap none of the mask gives Collapsed. A zero value or a zero mask always
            // gives Collapsed.
            if((vmState & State) != 0)
            {
                    return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

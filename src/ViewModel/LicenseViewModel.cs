using Prism.Licensing;
using Prism.Setup.UX.ViewModel.Mvvm;

namespace Prism.Setup.UX.ViewModel
{
    /// <summary>
    /// The licence step: the summary of the licence held, or the sign-in to get one.
    /// </summary>
    public class LicenseViewModel : PropertyNotifyBase
    {
        private const RegistrationState AlertStates = RegistrationState.ExpiredMessage | RegistrationState.Message | RegistrationState.Consent;
        private readonly InstallationViewModel _ivm;
        private readonly InstallationState _nextStep;
        private readonly bool _canGoBack;
        private RegistrationState _licenseRegistrationState;
        private string _password;
        private string _retypePassword;

        /// <param name="nextStep">The step after the licence.</param>
        /// <param name="canGoBack">The welcome screen came before, so there is a step to go back to.</param>
        public LicenseViewModel(InstallationViewModel ivm, InstallationState nextStep, bool canGoBack)
        {
            _ivm = ivm;
            _nextStep = nextStep;
            _canGoBack = canGoBack;
            _licenseRegistrationState = LicenseManagement.Instance.HasLicense ? RegistrationState.Summary : RegistrationState.SignIn;
        }

        public RegistrationState LicenseRegistrationState
        {
            get { return _licenseRegistrationState; }
            set { UpdateOnChangeAndRaise(ref _licenseRegistrationState, value, "LicenseRegistrationState", "IsAlertPrompt"); }
        }

        /// <summary>
        /// An alert the user must answer is shown.
        /// </summary>
        public bool IsAlertPrompt
        {
            get { return (_licenseRegistrationState & AlertStates) != 0; }
        }

        public string Password
        {
            get { return _password; }
            set { UpdateOnChangeAndRaise(ref _password, value); }
        }

        public string RetypePassword
        {
            get { return _retypePassword; }
            set { UpdateOnChangeAndRaise(ref _retypePassword, value); }
        }
    }
}

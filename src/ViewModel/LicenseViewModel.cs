using System;
using System.Net;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Prism.FenbenoClient.Handlers;
using Prism.Licensing;
using Prism.Licensing.Tool;
using Prism.Setup.UX.Enviorments;
using Prism.Setup.UX.Helper;
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.ViewModel.Mvvm;

namespace Prism.Setup.UX.ViewModel
{
    /// <summary>
    /// The licence step: the summary of the licence held, or the sign-in, serial number or offline
    /// key to get one.
    /// </summary>
    public class LicenseViewModel : PropertyNotifyBase
    {
        private const RegistrationState AlertStates = RegistrationState.ExpiredMessage | RegistrationState.Message | RegistrationState.Consent;
        private readonly InstallationViewModel _ivm;
        private readonly InstallationState _nextStep;
        private readonly bool _canGoBack;
        private RegistrationState _licenseRegistrationState;
        private RegistrationState _alertFrom;
        private string _email;
        private string _password;
        private string _retypePassword;
        private string _serialNumber;
        private string _firewallKey;
        private string _alertTitle;
        private string _alertText;
        private RelayCommand _actionCommand;
        private RelayCommand _closeErrorCommand;
        private RelayCommand _serialCommand;
        private RelayCommand _firewallCommand;
        private RelayCommand _backCommand;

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

        public string Email
        {
            get { return _email; }
            set { UpdateOnChangeAndRaise(ref _email, value); }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { UpdateOnChangeAndRaise(ref _serialNumber, value); }
        }

        /// <summary>
        /// The offline licence key, for a machine behind a firewall.
        /// </summary>
        public string FirewallKey
        {
            get { return _firewallKey; }
            set { UpdateOnChangeAndRaise(ref _firewallKey, value); }
        }

        public string AlertTitle
        {
            get { return _alertTitle; }
            private set { UpdateOnChangeAndRaise(ref _alertTitle, value); }
        }

        public string AlertText
        {
            get { return _alertText; }
            private set { UpdateOnChangeAndRaise(ref _alertText, value); }
        }

        /// <summary>
        /// From the summary, on to the next step; else tries the licence that the panel asks for,
        /// off the UI thread: granted gives the summary, refused the alert.
        /// </summary>
        public RelayCommand ActionCommand
        {
            get
            {
                return _actionCommand ?? (_actionCommand = new RelayCommand(p =>
                {
                    var panel = LicenseRegistrationState;
                    if (panel == RegistrationState.Summary)
                    {
                        _ivm.State = _nextStep;
                        return;
                    }
                    _alertFrom = panel;
                    var granted = false;
                    ThreadTools.Run(GetType().Name + ".ActionCommand", () => granted = TryActivate(panel),
                        () => LicenseRegistrationState = granted ? RegistrationState.Summary : RegistrationState.Message,
                        ex => LicenseRegistrationState = RegistrationState.Message);
                }, p => !IsAlertPrompt));
            }
        }

        /// <summary>
        /// Closes the alert, back to the panel it came from.
        /// </summary>
        public RelayCommand CloseErrorCommand
        {
            get { return _closeErrorCommand ?? (_closeErrorCommand = new RelayCommand(p => LicenseRegistrationState = _alertFrom)); }
        }

        /// <summary>
        /// Opens the serial number panel, or closes it back to the sign-in.
        /// </summary>
        public RelayCommand SerialCommand
        {
            get
            {
                return _serialCommand ?? (_serialCommand = new RelayCommand(p =>
                    LicenseRegistrationState = LicenseRegistrationState == RegistrationState.SerialNumber ? RegistrationState.SignIn : RegistrationState.SerialNumber));
            }
        }

        public RelayCommand FirewallCommand
        {
            get { return _firewallCommand ?? (_firewallCommand = new RelayCommand(p => LicenseRegistrationState = RegistrationState.FireWalled)); }
        }

        /// <summary>
        /// Back to the welcome screen, where it came before.
        /// </summary>
        public RelayCommand BackCommand
        {
            get { return _backCommand ?? (_backCommand = new RelayCommand(p => _ivm.StepBackToPreWelcome(), p => _canGoBack)); }
        }

        /// <summary>
        /// Makes the unattended run's calls for the panel's licence; false, with the alert's texts
        /// set, when it is refused or the server can't be reached.
        /// </summary>
        public bool TryActivate(RegistrationState panel)
        {
            try
            {
                bool set;
                if (panel == RegistrationState.FireWalled)
                {
                    set = LicenseManagement.Instance.TrySetDecripted(Encripter.DecryptFirewalledFromWeb(FirewallKey), true);
                }
                else
                {
                    var machineId = LicenseManagement.Instance.MachineID;
                    using (var stream = panel == RegistrationState.SerialNumber
                        ? LicensingHandler.GetLicenseWithSerial(PrismSetupEnvironment.ServerUrl, SerialNumber, machineId)
                        : LicensingHandler.GetLicensePost(PrismSetupEnvironment.ServerUrl, Email, Password, machineId))
                    {
                        LicenseManagement.Instance.ResetLicense();
                        set = LicenseManagement.Instance.TrySetDecripted(stream, true);
                    }
                }
                if (!set)
                {
                    throw new InvalidOperationException("License failed to set");
                }
                LicenseManagement.Instance.Save();
                return true;
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Error, "License not activated: " + e.Message);
                if (e is WebException && ((WebException)e).Response == null)
                {
                    AlertTitle = License.txt_licenseNoConnection;
                    AlertText = License.txt_behindFirewall;
                }
                else if (panel == RegistrationState.FireWalled)
                {
                    AlertTitle = License.txtLicenseInvalidKey;
                    AlertText = License.txtLicenseInvalidKeydDesc;
                }
                else if (panel == RegistrationState.SerialNumber)
                {
                    AlertTitle = License.txt_licenseInvalidSerial;
                    AlertText = License.txt_licenseInvalidSerialDesc;
                }
                else
                {
                    AlertTitle = License.txt_licenseInvalidSignIn;
                    AlertText = License.txt_licenseInvalidSignInDesc;
                }
                return false;
            }
        }
    }
}

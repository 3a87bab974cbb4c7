/*
 * View model for the setup welcome screen, holding the shared InstallationViewModel and the state
 * to move to next. The two-argument constructor starts Init, which hands ThreadTools.Run a work
 * action that reads the license flag and sends a launch tracking event, a completion action that
 * publishes the result and creates the LicenseViewModel, and an error action that marks the
 * installation Failed. NotHasLicense, IsNamed and Name are derived from HasLicense and IsLoaded,
 * so those setters raise notifications for them too. The commands move the shared
 * InstallationViewModel's State.
 */
using Prism.Licensing;
using Prism.Setup.UX.Helper;
using Prism.Setup.UX.Model;
using Prism.Setup.UX.ViewModel.Mvvm;
using System;
using System.Collections.Generic;

namespace Prism.Setup.UX.ViewModel
{
    public class WelcomeScreenViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Runs no Init, so IsLoaded stays false and Name stays empty.
        /// </summary>
        public WelcomeScreenViewModel()
        {
        }


        public WelcomeScreenViewModel(InstallationViewModel ivm, InstallationState nextStep)
        {
            InstallationViewModel = ivm;
            _nextStep = nextStep;

            Init();

        }

        #region Properties

        private InstallationState _nextStep;
        public InstallationState NextStep
        {
            get { return _nextStep; }
            set { UpdateOnChangeAndRaise(ref _nextStep, value, "NextStep"); }
        }

        private InstallationViewModel _ivm;
        public InstallationViewModel InstallationViewModel
        {
            get { return _ivm; }
            private set
            {
                _ivm = value;
            }
        }

        private bool _isLoaded;
        private bool _hasLicense;
        private readonly object _lock = new object();
        public bool HasLicense
        {
            get { return _hasLicense; }
            // NotHasLicense and IsNamed read this value too, so they are raised with it.
            private set { UpdateOnChangeAndRaise(ref _hasLicense, value, new string[] { "HasLicense", "NotHasLicense", "IsNamed" }); }
        }

        public bool NotHasLicense
        {
            get { return !_hasLicense; }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                // Name and IsNamed read IsLoaded, so they are raised along with the license
                // properties.
                UpdateOnChangeAndRaise(ref _isLoaded, value, new string[] { "IsLoaded", "HasLicense", "IsNamed", "Name", "NotHasLicense" });
            }
        }

        public bool IsNamed
        {
            get
            {
                // True only after loading, with a license and a first name that is not blank.
                return IsLoaded && HasLicense && !string.IsNullOrWhiteSpace(this.Name);
            }
        }

        public string OSNotification
        {
            get
            {
                var minVersion = "XP";
                var minWindowsServer = "2003 server";
                var os = System.Environment.OSVersion;
                // Both parts must be low: version 5.1 gives "XP", while 5.2 (minor not below 2) or
                // 6.1 (major not below 6) keeps the server text.
                if (os.Version.Major < 6 && os.Version.Minor < 2)
                {
                    minWindowsServer = minVersion;
                }

                return string.Format(Setup.UX.Resources.Localized.WelcomeScreen.txt_Xp32Warnning, minWindowsServer);
            }
        }

        public string Name
        {
            get
            {
                if (!IsLoaded) return string.Empty;
                var name = Prism.Licensing.LicenseManagement.Instance.FirstName;
                if (string.IsNullOrWhiteSpace(name)) return string.Empty;
                // A stored first name of "  x " becomes "x,".
                return name.Trim() + ",";
            }
        }


        #endregion

        private void Init()
        {
            // These locals carry the work action's results over to the completion action.
            string mid = string.Empty;
            bool isHaving = false;
            ThreadTools.Run("WelcomeScreenViewModel.Init", () =>
            {
                isHaving = Prism.Licensing.LicenseManagement.Instance.HasLicense;
                mid = Prism.Licensing.LicenseManagement.Instance.MachineID;

                InstallationReportModel.SendTrack(
                 "info",
                 "stp_lnch",
                 "stp_lnch",
                 new List<KeyValuePair<string, string>>()
                 {
                     new KeyValuePair<string, string>("stptype", string.Format("\"{0}\"",InstallationViewModel.InitialState))
                 });

            }, () =>
            {
                // HasLicense is set before IsLoaded, so the notifications that IsLoaded raises see
                // the final license value.
                HasLicense = isHaving;
                IsLoaded = true;

                InstallationViewModel.LicenseViewModel = new LicenseViewModel(this.InstallationViewModel, this._nextStep, true);
            },
            (ex) =>
            {
                // The inner exception's message is preferred, falling back to the outer message
                // when there is no inner exception.
                if (ex.InnerException != null) InstallationViewModel.ErrorMessage = ex.InnerException.Message;
                else InstallationViewModel.ErrorMessage= ex.Message;
                this._ivm.State = InstallationState.Failed;
            });

        }

        public void Refresh()
        {
            // Going through the setter raises the dependent NotHasLicense and IsNamed
            // notifications as well.
            HasLicense = Prism.Licensing.LicenseManagement.Instance.HasLicense;
        }

        #region Commands

        private RelayCommand _changeInstallationState;
        public RelayCommand ChangeInstallationState
        {
            get
            {
                // The command is created on first access, and the same instance is returned after
                // that.
                return _changeInstallationState ?? (_changeInstallationState = new RelayCommand(p =>
                {
                    // A null parameter, or any value that is not an InstallationState, maps to
                    // None.
                    InstallationState instEnum = (p is InstallationState) ? (InstallationState)p : InstallationState.None;
                    this.InstallationViewModel.State = instEnum;
                }));
            }
        }

        private RelayCommand _continueInstallationCommand;
        public RelayCommand ContinueInstallationCommand
        {
            get
            {
                return _continueInstallationCommand ?? (_continueInstallationCommand = new RelayCommand(p =>
                {
                    // NextStep is read when the command runs, so a change made through its setter
                    // after construction takes effect.
                    this.InstallationViewModel.State = NextStep;
                }));
            }
        }

        #endregion
    }
}

/*
 * Turns an InstallationState value into the user control that a WPF content binding shows for that
 * setup step, or into null for steps that show nothing. Each control is created on first request
 * and then kept in a static field, so every instance of the converter hands out the same control
 * objects for the rest of the process. A screen therefore keeps its state when the installer
 * leaves it and later comes back to it. Convert reads only the property that matches the state, so
 * a control is not built until its state first appears. ConvertBack throws, so the binding can
 * only run one-way.
 */
using Prism.Setup.UX.View;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Prism.Setup.UX.ViewModel;

namespace Prism.Setup.UX.Converter
{
    public class InstallationStateToControlConverter : IValueConverter
    {
        /// <summary>
        /// The field is static, so this cache is shared by all converter instances, and the
        /// property below fills it on first read. WPF elements belong to the thread that creates
        /// them, so these properties are meant to be read on the UI thread. The null check has no
        /// locking.
        /// </summary>
        private static AdvanceUserControl _cachedDetectedControl;
        public AdvanceUserControl CachedDetectedControl
        {
            get
            {
                if (_cachedDetectedControl == null)
                {
                    _cachedDetectedControl = new AdvanceUserControl();
                }
                return _cachedDetectedControl;
            }
        }
        /// <summary>
        /// Every field and property pair below follows the same pattern: the first read creates the
        /// control and every later read returns that same object.
        /// </summary>
        private static WelcomeScreenUserControl _welcomeScreenUserControl;
        public WelcomeScreenUserControl WelcomeScreenUserControl
        {
            get
            {
                if (_welcomeScreenUserControl == null)
                {
                    _welcomeScreenUserControl = new WelcomeScreenUserControl();
                }
                return _welcomeScreenUserControl;
            }
        }
        private static RepairUserControl _repairUserControl;
        public RepairUserControl RepairUserControl
        {
            get
            {
                if (_repairUserControl == null)
                {
                    _repairUserControl = new RepairUserControl();
                }
                return _repairUserControl;
            }
        }
        private static WelcomeUserControl _welcomeUserControl;
        public WelcomeUserControl WelcomeUserControl
        {
            get
            {
                if (_welcomeUserControl == null)
                {
                    _welcomeUserControl = new WelcomeUserControl();
                }
                return _welcomeUserControl;
            }
        }
        private static InstallationApplyingControl _cachedApplyingControl;
        public InstallationApplyingControl CachedApplyingControl
        {
            get
            {
                if (_cachedApplyingControl == null)
                {
                    _cachedApplyingControl = new InstallationApplyingControl();
                }
                return _cachedApplyingControl;
            }
        }
        private static UpgradeUserControl _upgradeUserControl;
        public UpgradeUserControl UpgradeUserControl
        {
            get
            {
                if (_upgradeUserControl == null)
                {
                    _upgradeUserControl = new UpgradeUserControl();
                }
                return _upgradeUserControl;
            }
        }
        private static LicenseUserControl _licenseUserControl;
        public LicenseUserControl LicenseUserControl
        {
            get
            {
                if (_licenseUserControl == null)
                {
                    _licenseUserControl = new LicenseUserControl();
                }
                return _licenseUserControl;
            }
        }
        private static CheckingComponentsControl _checkingComponentsControl;
        public CheckingComponentsControl CheckingComponentsControl
        {
            get
            {
                if (_checkingComponentsControl == null)
                {
                    _checkingComponentsControl = new CheckingComponentsControl();
                }
                return _checkingComponentsControl;
            }
        }
        private static UninstallPreUserControl _uninstallPreUserControl;
        public UninstallPreUserControl UninstallPreUserControl
        {
            get
            {
                if (_uninstallPreUserControl == null)
                {
                    _uninstallPreUserControl = new UninstallPreUserControl();
                }
                return _uninstallPreUserControl;
            }
        }
        private static UninstallingUserControl _uninstallingUserControl;
        public UninstallingUserControl UninstallingUserControl
        {
            get
            {
                if (_uninstallingUserControl == null)
                {
                    _uninstallingUserControl = new UninstallingUserControl();
                }
                return _uninstallingUserControl;
            }
        }
        private static InstallationCompleteControl _installationCompleteControl;
        public InstallationCompleteControl InstallationCompleteControl
        {
            get
            {
                if (_installationCompleteControl == null)
                {
                    _installationCompleteControl = new InstallationCompleteControl();
                }
                return _installationCompleteControl;
            }
        }
        private static InstallationFailedUserControl _installationFailedUserControl;
        public InstallationFailedUserControl InstallationFailedUserControl
        {
            get
            {
                if (_installationFailedUserControl == null)
                {
                    _installationFailedUserControl = new InstallationFailedUserControl();
                }
                return _installationFailedUserControl;
            }
        }
        private static CancelInstallationUserControl _cancelInstallationUserControl;
        public CancelInstallationUserControl CancelInstallationUserControl
        {
            get
            {
                if (_cancelInstallationUserControl == null)
                {
                    _cancelInstallationUserControl = new CancelInstallationUserControl();
                }
                return _cancelInstallationUserControl;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DependencyProperty.UnsetValue arrives when the binding has no resolved value yet.
            // The is test turns away null and every other type, so a binding to the wrong property
            // type shows nothing instead of throwing.
            if (value == null || value == DependencyProperty.UnsetValue || value is InstallationState == false)
            {
                return null;
            }

            switch ((InstallationState)value)
            {
                // None and Initializing give null, which leaves the hosting content empty.
                case InstallationState.None:
                    return null;
                case InstallationState.PreWelcomeScreen:
                    // PreWelcomeScreen and DetectedAbsent map to two different welcome controls.
                    return WelcomeScreenUserControl;
                case InstallationState.Registration:
                    return LicenseUserControl;
                case InstallationState.Checking:
                    return CheckingComponentsControl;
                case InstallationState.Initializing:
                    return null;
                case InstallationState.Uninstall:
                    return UninstallPreUserControl;
                case InstallationState.Uninstalling:
                    return UninstallingUserControl;
                case InstallationState.DetectedAbsent:
                    return WelcomeUserControl;
                case InstallationState.DetectedNewer:
                    return UpgradeUserControl;
                case InstallationState.DetectedPresent:
                    return RepairUserControl;
                case InstallationState.AdvanceInstallation:
                    // AdvanceInstallation maps to the control held in CachedDetectedControl, and
                    // Applying maps to the one in CachedApplyingControl, so these property names
                    // do not follow the state names.
                    return CachedDetectedControl;
                case InstallationState.Applying:
                    return CachedApplyingControl;
                case InstallationState.Applied:
                    return InstallationCompleteControl;
                case InstallationState.Failed:
                    return InstallationFailedUserControl;
                case InstallationState.Cancel:
                    return CancelInstallationUserControl;
                // Uninstaled and Closed share a single null result, so no control is shown after
                // uninstalling or on close.
                case InstallationState.Uninstaled:
                case InstallationState.Closed:
                    return null;
            }
            // Reached only for a boxed InstallationState that matches no case, such as an integer
            // cast to InstallationState that names no member. The is check above lets such a value
            // through.
            throw new InvalidCastException();

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using Prism.Setup.UX.CheckUp.Network;
using Prism.Setup.UX.Configuration;
using Prism.Setup.UX.ViewModel.Mvvm;

namespace Prism.Setup.UX.ViewModel
{
    /// <summary>
    /// The advanced installation step: the components chosen in the installation's feature tree,
    /// and the web site's name and port.
    /// </summary>
    public class AdvancedViewModel : PropertyNotifyBase
    {
        public enum WebServerTypes
        {
            IIS,
            IISExpress,
            Manual
        }

        private readonly InstallationViewModel _ivm;
        private readonly InstallationState _rollbackState;
        private RelayCommand _backCommand;
        private RelayCommand _installCommand;

        public AdvancedViewModel(InstallationViewModel ivm)
            : this(ivm, ivm.State)
        {
        }

        /// <param name="rollbackState">The step the installation came from.</param>
        public AdvancedViewModel(InstallationViewModel ivm, InstallationState rollbackState)
        {
            _ivm = ivm;
            _rollbackState = rollbackState;
        }

        public bool IsServerSupported
        {
            get { return IsSelected("PrismServerFeature") || IsSelected("PrismServerBDFeature"); }
        }

        public bool IsWebSupported
        {
            get { return IsSelected("PrismWebFeature"); }
        }

        public bool IsDesktopSupported
        {
            get { return IsSelected("PrismDesktopFeature"); }
        }

        public bool IsElatiCubeManagerSelected
        {
            get { return IsSelected("ElastiCubeManagerFeature"); }
        }

        /// <summary>
        /// BI Studio is the desktop feature's application.
        /// </summary>
        public bool IsBIStudioSelected
        {
            get { return IsDesktopSupported; }
        }

        public bool IsServerConsoleSelected
        {
            get { return IsSelected("ServerConsoleFeature"); }
        }

        public WebServerTypes WebServerType
        {
            get
            {
                if (IsSelected("IIsFeature")) return WebServerTypes.IIS;
                if (IsSelected("IIsExpressFeature")) return WebServerTypes.IISExpress;
                return WebServerTypes.Manual;
            }
        }

        public string WebsiteName
        {
            get { return _ivm.WebSiteName; }
            set
            {
                _ivm.WebSiteName = value;
                OnPropertyChanged("WebsiteName");
            }
        }

        public string PortText
        {
            get { return _ivm.WebSitePort; }
            set
            {
                _ivm.WebSitePort = value;
                OnPropertiesChanged(new[] { "PortText", "IsPortUsed" });
            }
        }

        /// <summary>
        /// The typed port is taken on this machine; the port that the product's web already
        /// listens on is not, since it is this setup's own.
        /// </summary>
        public bool IsPortUsed
        {
            get
            {
                int port;
                return int.TryParse(PortText, out port) && PortText != ConfigGetter.OriginalListenPort && !NetworkPortIP.IsPortAvailable(port);
            }
        }

        /// <summary>
        /// Back to the step the advanced screen came from.
        /// </summary>
        public RelayCommand BackCommand
        {
            get { return _backCommand ?? (_backCommand = new RelayCommand(p => _ivm.State = _rollbackState)); }
        }

        /// <summary>
        /// Modifies an installed product, upgrades on an upgrade, and otherwise installs.
        /// </summary>
        public RelayCommand InstallCommand
        {
            get
            {
                return _installCommand ?? (_installCommand = new RelayCommand(p =>
                {
                    if (_ivm.Installed)
                    {
                        _ivm.ModifyCommand.Execute(p);
                    }
                    else if (_ivm.Upgrade)
                    {
                        _ivm.InstallCommand.Execute(p);
                    }
                    else
                    {
                        _ivm.State = InstallationState.Applying;
                    }
                }));
            }
        }

        private bool IsSelected(string featureId)
        {
            return _ivm.FeatureTreeInstallation != null && _ivm.FeatureTreeInstallation.IsFeatureSelected(featureId);
        }
    }
}

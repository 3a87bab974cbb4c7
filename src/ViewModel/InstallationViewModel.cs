/*
 * Runs the installer's screens and flow on top of the WiX bootstrapper engine: handlers for its
 * detect, plan, cache, execute and apply events update the properties and commands that the views
 * bind to, and move State from step to step. DetectComplete either activates a license and plans
 * at once for non-interactive runs or, in full display, checks the machine and opens the first
 * screen. Entering Applying runs a chain of gates: running-process polling, then a disk-space
 * check, then Plan, whose PlanComplete handler calls Apply. A successful apply saves the feature
 * tree to a shared XML file and moves to Checking, where post-install tests run one after another
 * with retries before Applied. Settings such as the IIS site, port and feature choices are
 * mirrored into engine string variables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Prism.Licensing;
using Prism.Licensing.Tool;
using Prism.Setup.UX.Branding;
using Prism.Setup.UX.CheckUp.Network;
using Prism.Setup.UX.Configuration;
using Prism.Setup.UX.Enviorments;
using Prism.Setup.UX.FeatureTree;
using Prism.Setup.UX.Helper;
using Prism.Setup.UX.IIS;
using Prism.Setup.UX.Model;
using Prism.Setup.UX.Monitor;
using Prism.Setup.UX.Process;
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.ViewModel.Mvvm;
using Prism.FenbenoClient.Handlers;
using Prism.FenbenoClient.Lib;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.ViewModel
{
    public class InstallationViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Polling interval, in seconds, of the process timer that ListenToRunningProcesses starts;
        /// 0.5 gives two checks a second.
        /// </summary>
        public const double TimerTick = .5;
        /// <summary>
        /// Activity id that ApplyComplete passes to MarketoSyncer.TriggerActivity together with the
        /// license email. _marketoTracSend limits this to once per instance.
        /// </summary>
        private const string InstallationMarketoID = "1838";
        /// <summary>
        /// Manifest resource name of the feature tree built into the assembly. Deserialize and
        /// DeserializePre fall back to it when _featureFile does not exist, and DeserializeEmbeded
        /// always reads it.
        /// </summary>
        private const string FeatureTreeEmbededResource = "Prism.Setup.UX.FeatureTree.featureTree.xml";
        /// <summary>
        /// Saved feature selection: the Brand.brand_company folder under CommonApplicationData,
        /// holding a file named Brand.brand_product followed by Feature.xml. Serialize writes it
        /// after a successful non-uninstall apply, the next run reads it back, and
        /// UninstallCommandExecute deletes it.
        /// </summary>
        private readonly string _featureFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Brand.brand_company) + "\\" + Brand.brand_product + "Feature.xml";
        /// <summary>
        /// Company folder under CommonApplicationData. Its existence sets an engine variable in the
        /// constructor, and RemoveAllDataOnFlagChecked deletes it with everything inside,
        /// _featureFile included, since that file sits in the same folder.
        /// </summary>
        private readonly string _commonApplicationDataSisene = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Brand.brand_company);
        /// <summary>
        /// Set once the license-email activity has been triggered, so repeated ApplyComplete events
        /// in one run send it only once.
        /// </summary>
        private bool _marketoTracSend = false;
        private bool _performMigration = false;
        /// <summary>
        /// Shared lock object. It guards the one-time read in IsReactivateOnly, and
        /// ProcessesTimerTick takes it with Monitor.TryEnter, so a tick that finds the previous
        /// tick still running returns at once instead of waiting.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Number of ResolveSource calls per package or container id in the current apply.
        /// ResolveSource allows a download for the first three, and ApplyBegin clears the counts
        /// for non-uninstall runs.
        /// </summary>
        private readonly Dictionary<string, int> _downloadRetries = new Dictionary<string, int>();

        /// <summary>
        /// Action that StepIntoInsufficientDiskSpace plans with. It starts as the command-line
        /// action, and RepairCommand and ModifyCommand switch it to Modify before starting the
        /// apply chain.
        /// </summary>
        public LaunchAction LaunchAction = WixUx.Model.Command.Action;
        /// <summary>
        /// Launch label chosen by DetectComplete: Inst, Repair, Upgrade or Uninst. It is static, so
        /// every instance sees the value from the last detection. The uninstall launch tracking
        /// event sends it as stptype.
        /// </summary>
        public static string InitialState = "Inst";
        /// <summary>
        /// Phase reported with each package progress update. ApplyProgress uses it to choose
        /// between the downloading and installing message formats, and None shows the bare package
        /// name.
        /// </summary>
        public enum StepIndications
        {
            None,
            Downloading,
            Installing
        }

        private static readonly string StartMenuDir= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs");
        private DispatcherTimer _timer;
        private StepIndications _stepIndication;
        /// <summary>
        /// Feature tree that the views bind to and the plan reads. Deserialize loads it,
        /// adjustOldFeatureTreeStructure may swap it for the embedded tree, setIIsVar changes its
        /// IIS choice, and Serialize saves it after a successful apply.
        /// </summary>
        private FeatureTree.FeatureTree _featureTree = null;
        /// <summary>
        /// Second copy, loaded from the same source as _featureTree, which the screens do not edit.
        /// When the product is installed, BootstrapperPlanMsiFeature compares against it to find
        /// features the user has just deselected.
        /// </summary>
        private FeatureTree.FeatureTree _prefeatureTree = null;
        /// <summary>
        /// Default tree read from the manifest resource. It is filled only when
        /// adjustOldFeatureTreeStructure finds an old layout.
        /// </summary>
        private FeatureTree.FeatureTree _embededFeatureTree = null;
        private RootViewModel _root;
        private bool _needToKeepBiStudioShortCut;
        private bool _canceled;
        private bool _upgrade = false;
        private bool _notUpgrade = false;
        private bool _downgrade = false;
        private bool _uppgradeDisabled = false;
        private string _installedVersion;
        private bool _planAttempted;
        /// <summary>
        /// Null until IsReactivateOnly is first read; after that it holds the cached command-line
        /// value.
        /// </summary>
        private bool? _isReactivateOnly;
        private bool _installed;
        private bool _cleanInstalled;
        private InstallationState _state;
        private LaunchAction _plannedAction;
        /// <summary>
        /// Window handle passed to Engine.Apply. Plan sets it only in full display, from
        /// WixUx.View; it stays IntPtr.Zero otherwise or when no view exists.
        /// </summary>
        private IntPtr _hwnd;
        /// <summary>
        /// State picked by DetectComplete before any checks ran. TryAgainCommand returns to it when
        /// the failure was not a connectivity error.
        /// </summary>
        private InstallationState _detectedStep;
        private string _errorMessage;
        private string _supportArticleURL;
        private int _progress;
        private int _checkingProgress;
        private string _checkingStepDescription;
        private string _checkingNextStepDescription;
        private string _checkingError;
        private int _cacheProgress;
        private long _downloadedProgress;
        private long _totalDownloadedProgress;
        private int _executeProgress;
        private bool _isConnectvityError = false;
        private bool _isInsufficientDiskSpace = false;
        private bool _isIISError = false;
        private bool _isInstalationError = false;
        private string _websiteName;
        private string _diskSpaceRequired;
        private bool _isRemovingUserData;
        private string _webSitePort;
        private string _webSiteProtocol;
        private string _message = Localized.Installing.message_preparing;
        private bool _isWebStorageSqlSupported = true;
        private bool _isWebIISSupported = true;
        private bool _isExecutionStarted = false;
        private AdvancedViewModel _advancedViewModel;
        private LicenseViewModel _licenseViewModel;
        private WelcomeScreenViewModel _welcomeScreenViewModel;
        private CompletedViewModel _completedViewModel;
        private string _nextMessage;
       
        /// <summary>
        /// Requested state per package id, as left by PlanPackageBegin after all its overrides.
        /// </summary>
        private readonly Dictionary<string, RequestState> _packageList = new Dictionary<string, RequestState>();
        /// <summary>
        /// Detected state per package from DetectPackageComplete. RegisterMonitor hands this same
        /// dictionary instance to MonitorHelper, so MonitorHelper sees the entries added after
        /// registration.
        /// </summary>
        private readonly Dictionary<string, PackageState> _packageListPre = new Dictionary<string, PackageState>();
        /// <summary>
        /// Packages whose progress is shown during apply, each with the last percent reported for
        /// it. PreperInstallationProgress fills it with zeros after planning, and ApplyProgress
        /// only updates ids already present.
        /// </summary>
        private readonly Dictionary<string, int> _packageInstaled = new Dictionary<string, int>();
        /// <summary>
        /// Collects two names per planned package in BootstrapperPlanPackageComplete.
        /// </summary>
        private readonly List<string> _logVariables = new List<string>();
        private PrismProcesses _prismRunningProcesses;
        private bool _isProcessRunning;
        private bool _isProcessRunningSkippedOnce;
        private ICommand _licenseCommand;
        private ICommand _installCommand;
        private ICommand _testAgainCommand;
        private ICommand _checkProcessCommand;
        private ICommand _checkDiskSpace;
        private ICommand _repairCommand;
        private ICommand _modifyCommand;
        private ICommand _uninstallCommand;
        private ICommand _tryAgainCommand;
        private ICommand _intallIISExpressCommand;
        private ICommand _skipCheckCommand;
        private ICommand _skipCheckProcessCommand;
        private ICommand _continueWithLowRAMCommand;
        /// <summary>
        /// Index into Tests of the test that CheckComponents runs next. ResetCheckingIndications
        /// leaves it unchanged, so TestAgainCommand resumes at the test that failed instead of
        /// starting over.
        /// </summary>
        private int _checkedCounter;
        private RelayCommand _stepIntoAdvancedCommand;
        private RelayCommand _stepIntoProceedCommand;
        private RelayCommand _navigateToUrlCommand;
        private bool _isEluaClicked = false;
        private bool _advanceClicked = false;
        private bool _supportClicked = false;
        private bool _rebootRequired = false;
        private bool _lowRAM = false;
        public double TimerTickUpgrade = 8;
        /// <summary>
        /// Order matters here. SetIISFromArguments must run before the three property reads so
        /// their lazy getters start from command-line values. The feature tree must be loaded
        /// before adjustOldFeatureTreeStructure inspects it. AdvancedViewModel must exist before
        /// RegisterMonitor hands it to MonitorHelper.
        /// </summary>
        public InstallationViewModel(RootViewModel root)
        {
            _root = root;
            SetIISFromArguments();
            // These reads are kept for their side effects. The port and protocol getters resolve
            // their values and write them into websitePortVar and websiteProtocol, and the name
            // getter syncs the site name between IISFunctions and webSiteNameVar, all before any
            // planning.
            var webSitePort = WebSitePort;
            var webSiteName = WebSiteName;
            var webSiteProtocol = WebSiteProtocol;
            WixUx.SetCommandLineRequest();
            ImportAllEcubeSamples();
            // Deserialize and DeserializePre read the same source, either the saved file or the
            // embedded resource, into two separate trees.
            Deserialize();
            DeserializePre();
            if (LaunchAction.Uninstall != WixUx.Model.Command.Action)
            {
                // The flag is only ever set to 1, and only when the company folder already exists
                // at startup.
                if (Directory.Exists(_commonApplicationDataSisene))
                {
                    WixUx.Model.Engine.StringVariables["fenbeno_common_app_data_folder_exsist_var"] = "1";
                }
                // Rebranded builds also set IsRebrandedVar to 1 for the engine.
                if (BrandTools.IsRebranded)
                {
                    WixUx.Model.Engine.StringVariables["IsRebrandedVar"] = "1";
                }
                adjustOldFeatureTreeStructure();
            }
            // Created before Register and RegisterMonitor, because RegisterMonitor passes this
            // instance to MonitorHelper and PlanPackageBegin reads its support flags.
            AdvancedViewModel = new AdvancedViewModel(this);
            Register();
            RegisterMonitor();
            // The IIS option is marked unsupported on Windows XP and older, as judged by
            // IsWinXPOrLower.
            IsWebIISSupported = !IsWinXPOrLower();
            // Requeries command CanExecute every 500 ms; the process-polling timer is _timer.
            var requeryTimer = new DispatcherTimer();
            requeryTimer.Interval = TimeSpan.FromMilliseconds(500);
            requeryTimer.IsEnabled = true;
            requeryTimer.Tick += (a, b) => CommandManager.InvalidateRequerySuggested();
        }
        
        /// <summary>
        /// Loads the built-in default tree into _embededFeatureTree. Any exception is only logged
        /// at verbose level, and the field keeps its old value.
        /// </summary>
        private void DeserializeEmbeded()
        {
            try
            {
                var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(FeatureTreeEmbededResource);
                if (stream != null)
                {
                    var featureSerial = new XmlSerializer(typeof(FeatureTree.FeatureTree));
                    _embededFeatureTree = (FeatureTree.FeatureTree)featureSerial.Deserialize(stream);
                }
                stream.Close();
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, e.Message);
            }
        }
        /// <summary>
        /// Copies the IIS site name and port given on the command line through the property
        /// setters, which also store them in the engine variables and in IISFunctions. A null
        /// argument leaves the field null, so the lazy getter finds a default later.
        /// </summary>
        private void SetIISFromArguments()
        {
            if (WixUx.IISWebsiteName != null)
            {
                WebSiteName = WixUx.IISWebsiteName;
            }

            if (WixUx.IISWebsitePort != null)
            {
                WebSitePort = WixUx.IISWebsitePort;
            }
        }
        

        /// <summary>
        /// Treats the loaded tree as an old layout when any feature id contains
        /// PrismBIStudio_Feature, and then switches to the embedded default tree, carrying over
        /// only the PrismServerBDFeature and IIsFeature choices. The switch writes the field
        /// directly, so no change notification is raised, and _prefeatureTree keeps the old layout.
        /// </summary>
        private void adjustOldFeatureTreeStructure()
        {
            var features = FeatureTreeInstallation.Features().ToList();
            if (features.Any(f => f.Id.Contains("PrismBIStudio_Feature")))
            {
                DeserializeEmbeded();
                // An id that the old tree lacks leaves its choice to the embedded tree.
                var feature = features.FirstOrDefault(f => f.Id.Contains("PrismServerBDFeature"));
                if (feature != null && feature.Selected)
                {
                    // A selected PrismServerBDFeature in the old tree replaces PrismServerFeature
                    // in the new one. The code always selects one of the pair and deselects the
                    // other, as Deserialize does for the same pair.
                    _embededFeatureTree.SetFeatureSelected("PrismServerBDFeature", true);
                    _embededFeatureTree.SetFeatureSelected("PrismServerFeature", false);
                }
                var featureIIs = features.FirstOrDefault(f => f.Id.Contains("IIsFeature"));
                if (featureIIs != null && featureIIs.Selected)
                {
                    _embededFeatureTree.SetFeatureSelected("IIsFeature", true);
                    _embededFeatureTree.SetFeatureSelected("IIsExpressFeature", false);
                }
                _featureTree = _embededFeatureTree;
            }
        }

        /// <summary>
        /// Starts from true. It becomes false for any major version above 5, or for version 5.2 and
        /// later on a 64-bit OS. Examples: 6.1 gives false, 5.1 gives true, and 5.2 gives false on
        /// 64-bit but true on 32-bit. If reading the version throws, the result stays true.
        /// </summary>
        public static bool IsWinXPOrLower()
        {
            var isXpOrLower = true;
            try
            {
                var OsInfo = Environment.OSVersion;
                if (OsInfo.Version.Major > 5)
                {
                    isXpOrLower = false;
                }
                else if (Environment.Is64BitOperatingSystem && OsInfo.Version.Major == 5 && OsInfo.Version.Minor > 1)
                {
                    isXpOrLower = false;
                }
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "IsWinXPOrLower : " + e.Message);
            }
            return isXpOrLower;
        }

        /// <summary>
        /// True only when the reported major version is exactly 10. An exception is logged and
        /// gives false.
        /// </summary>
        public static bool IsWin10()
        {
            var isWin10 = false;
            try
            {
                if (Environment.OSVersion.Version.Major == 10)
                {
                    isWin10 = true;
                }
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "IsWin10 : " + e.Message);
            }
            return isWin10;
        }

        public string LinktoFullVersion
        {
            // Inserts the running bundle version into the localized link text.
            get { return string.Format(Installing.txt_linktoFull, InstallationVersion.ToString()); }
        }

        /// <summary>
        /// Reads WixUx.LicenseModeCommandLine once and caches it, so this instance does not see
        /// later changes to that value.
        /// </summary>
        public bool IsReactivateOnly
        {
            get
            {
                if (!_isReactivateOnly.HasValue)
                {
                    lock (_lock)
                    {
                        _isReactivateOnly = WixUx.LicenseModeCommandLine;
                    }
                }
                return _isReactivateOnly.Value;
            }
        }

        public bool IsProcessRunningSkippedOnce
        {
            get { return _isProcessRunningSkippedOnce; }
            set { UpdateOnChangeAndRaise(ref _isProcessRunningSkippedOnce, value, "IsPoricessRunningSkippedOnce"); }
        }

        public bool PerformMigration
        {
            get { return _performMigration; }
            set { UpdateOnChangeAndRaise(ref _performMigration, value); }
        }

        public bool IsEluaClicked
        {
            get { return _isEluaClicked; }
            set { UpdateOnChangeAndRaise(ref _isEluaClicked, value); }
        }

        public bool IsSupportClicked
        {
            get { return _supportClicked; }
            set { UpdateOnChangeAndRaise(ref _supportClicked, value, "SupportClicked"); }
        }

        /// <summary>
        /// Any OS with a major version above 6 counts as privileged without checking anything else.
        /// On version 6 and lower the engine variable Privileged must equal 1; Windows 7, version
        /// 6.1, for example, depends on the variable. DetectComplete fails the setup when this is
        /// false.
        /// </summary>
        public bool IsPrivileged
        {
            get
            {
                var OsInfo = Environment.OSVersion;
                if (OsInfo.Version.Major > 6) return true;
                return WixUx.Model.Engine.StringVariables["Privileged"].ToString(CultureInfo.InvariantCulture) == "1";
            }
        }

        public bool RebootRequired
        {
            get { return _rebootRequired; }
            set { UpdateOnChangeAndRaise(ref _rebootRequired, value); }
        }

        /// <summary>
        /// Also notifies CanContinue, whose value comes from this field. DetectComplete sets it
        /// when memory is low, and ContinueWithLowRAMExecute clears it.
        /// </summary>
        public bool LowRAM
        {
            get { return _lowRAM; }
            set
            {
                UpdateOnChangeAndRaise(ref _lowRAM, value);
                OnPropertyChanged("CanContinue");
            }
        }

        public bool CanContinue
        {
            get { return !_lowRAM; }
        }

        public bool IsAdvanceClicked
        {
            get { return _advanceClicked; }
            set { UpdateOnChangeAndRaise(ref _advanceClicked, value); }
        }

        public StepIndications StepIndication
        {
            get { return _stepIndication; }
            set { UpdateOnChangeAndRaise(ref _stepIndication, value); }
        }

        public bool IsWebStorageSqlSupported
        {
            get { return _isWebStorageSqlSupported; }
            set
            {
                UpdateOnChangeAndRaise(ref _isWebStorageSqlSupported, value);
            }
        }

        public bool IsWebIISSupported
        {


            get { return _isWebIISSupported; }
            set
            {
                UpdateOnChangeAndRaise(ref _isWebIISSupported, value);
            }
        }

        /// <summary>
        /// Raises both its own name and the combined name IsConnectvityErrorIsWebIISSupported, so
        /// bindings to either name are refreshed.
        /// </summary>
        public bool IsConnectvityError
        {
            get { return _isConnectvityError; }
            set
            {
                UpdateOnChangeAndRaise(ref _isConnectvityError, value,
                    "IsConnectvityError", "IsConnectvityErrorIsWebIISSupported");
            }
        }

        public bool IsInsufficientDiskSpace
        {
            get { return _isInsufficientDiskSpace; }
            set
            {
                UpdateOnChangeAndRaise(ref _isInsufficientDiskSpace, value,
                    "IsInsufficientDiskSpace", "IsInsufficientDiskSpaceIsWebIISSupported");
            }
        }

        public bool IsIISError
        {
            get { return _isIISError; }
            set { UpdateOnChangeAndRaise(ref _isIISError, value); }
        }
        public bool IsInstalationError
        {
            get { return _isInstalationError; }
            set { UpdateOnChangeAndRaise(ref _isInstalationError, value); }
        }

        public string DiskSpaceRequired
        {
            get { return _diskSpaceRequired; }
            set { UpdateOnChangeAndRaise(ref _diskSpaceRequired, value); }
        }

        public Version InstallationVersion
        {
            get { return WixUx.Model.Version; }
        }

        public string MachineID
        {
            get { return LicenseManagement.Instance.MachineID; }
        }

        /// <summary>
        /// No notification is raised when the same tree instance is assigned again.
        /// </summary>
        public FeatureTree.FeatureTree FeatureTreeInstallation
        {
            get { return _featureTree; }
            set
            {
                if (_featureTree == value) return;
                _featureTree = value;
                OnPropertyChanged("FeatureTreeInstallation");
            }
        }

        /// <summary>
        /// InstallationTypes and Tests both read through FeatureTreeInstallation, and both return
        /// null while no tree is loaded.
        /// </summary>
        public ObservableCollection<InstallationType> InstallationTypes
        {
            get { return FeatureTreeInstallation == null ? null : FeatureTreeInstallation.InstallationTypes; }
        }

        /// <summary>
        /// SelectedFeatureTests builds the list on every read, so it follows the current feature
        /// selection.
        /// </summary>
        public List<Test> Tests
        {
            get { return FeatureTreeInstallation == null ? null : FeatureTreeInstallation.SelectedFeatureTests(); }
        }
        
        public bool IsProcessRunning
        {
            get { return _isProcessRunning; }
            set { UpdateOnChangeAndRaise(ref _isProcessRunning, value); }
        }
        /// <summary>
        /// Created on first read with PrismProcesses(true) when null. StepOutOfRunningProcesses
        /// sets it to null, so the next read builds a fresh list.
        /// </summary>
        public PrismProcesses PrismRunningProcess
        {
            get
            {
                if (_prismRunningProcesses == null)
                {
                    _prismRunningProcesses = new PrismProcesses(true);
                }
                return _prismRunningProcesses;
            }
            set { UpdateOnChangeAndRaise(ref _prismRunningProcesses, value); }
        }

        /// <summary>
        /// Re-runs StepIntoRunningProcesses. Once IsProcessRunningSkippedOnce is true, this goes
        /// straight on to the disk check.
        /// </summary>
        public ICommand CheckProcessCommand
        {
            get
            {
                if (_checkProcessCommand == null)
                {
                    _checkProcessCommand = new RelayCommand((p) => StepIntoRunningProcesses());
                }
                return _checkProcessCommand;
            }
        }
        /// <summary>
        /// Re-runs the disk-space check. When there is now enough space, it also starts planning.
        /// </summary>
        public ICommand CheckDiskSpaceCommand
        {
            get
            {
                if (_checkDiskSpace == null)
                {
                    _checkDiskSpace = new RelayCommand((p) => StepIntoInsufficientDiskSpace());
                }
                return _checkDiskSpace;
            }
        }
        /// <summary>
        /// Leaves the running-process step without waiting for the processes to close; the flow
        /// then continues with the disk check.
        /// </summary>
        public ICommand SkipCheckProcessCommand
        {
            get
            {
                if (_skipCheckProcessCommand == null)
                {
                    _skipCheckProcessCommand = new RelayCommand((p) => StepOutOfRunningProcesses());
                }
                return _skipCheckProcessCommand;
            }
        }

        /// <summary>
        /// On first read, a non-empty IISFunctions.webSiteName takes precedence and is written into
        /// the engine variable webSiteNameVar. Otherwise the engine variable is read and copied
        /// into IISFunctions. The result is cached, and the setter keeps all three places equal.
        /// </summary>
        public string WebSiteName
        {
            get
            {
                if (_websiteName == null)
                {
                    var name = IISFunctions.webSiteName;
                    if (!string.IsNullOrEmpty(name))
                    {
                        WixUx.Model.Engine.StringVariables["webSiteNameVar"] = _websiteName = name;
                    }
                    else
                    {
                        _websiteName = WixUx.Model.Engine.StringVariables["webSiteNameVar"];
                        IISFunctions.webSiteName = _websiteName;
                    }
                }
                return _websiteName;
            }
            set
            {
                _websiteName = value;
                WixUx.Model.Engine.StringVariables["webSiteNameVar"] = _websiteName;
                IISFunctions.webSiteName = _websiteName;
                OnPropertyChanged("WebSiteName");
            }
        }

        /// <summary>
        /// Resolves the port once, in this order: ConfigGetter.MainListenPort, which is also
        /// recorded as OriginalListenPort; then IISFunctions.webSitePort; then the engine variable
        /// websitePortVar. Only the last source is tested for use: if that port is taken,
        /// GetAvailablePort supplies another, starting from it. Every read writes the cached value
        /// back into websitePortVar.
        /// </summary>
        public string WebSitePort
        {
            get
            {
                if (_webSitePort == null)
                {
                    _webSitePort = ConfigGetter.MainListenPort;
                    ConfigGetter.OriginalListenPort = _webSitePort;
                    if (string.IsNullOrEmpty(_webSitePort))
                    {
                        _webSitePort = IISFunctions.webSitePort;
                    }
                    else
                    {
                        IISFunctions.webSitePort = _webSitePort;
                    }
                    if (string.IsNullOrEmpty(_webSitePort))
                    {
                        _webSitePort = WixUx.Model.Engine.StringVariables["websitePortVar"];
                        // int.Parse throws when the variable is not a whole number, and that
                        // exception leaves the getter.
                        var port = int.Parse(_webSitePort);
                        if (!NetworkPortIP.IsPortAvailable(port))
                        {
                            _webSitePort = NetworkPortIP.GetAvailablePort(port).ToString();
                        }
                        IISFunctions.webSitePort = _webSitePort;
                    }
                }
                WixUx.Model.Engine.StringVariables["websitePortVar"] = _webSitePort;
                return _webSitePort;
            }
            set
            {
                _webSitePort = value;
                WixUx.Model.Engine.StringVariables["websitePortVar"] = _webSitePort;
                IISFunctions.webSitePort = _webSitePort;
                OnPropertyChanged("WebSitePort");
            }
        }

        /// <summary>
        /// Uses https when ConfigGetter.SslEnabled is true, otherwise the engine variable
        /// websiteProtocol. A failure is logged as a warning. The value is cached only when it is
        /// not blank, so a blank result is looked up again on the next read, and every read writes
        /// the value back to the variable.
        /// </summary>
        public string WebSiteProtocol
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_webSiteProtocol))
                {
                    try
                    {
                        if(ConfigGetter.SslEnabled)
                            _webSiteProtocol = "https";

                        if (string.IsNullOrEmpty(_webSiteProtocol))
                        {
                            _webSiteProtocol = WixUx.Model.Engine.StringVariables["websiteProtocol"];
                        }
                    }
                    catch
                    {
                        WixUx.Model.Engine.Log(LogLevel.Error, "WARNING: Coudn't get websiteProtocol from Discovery. Will try again after installation.");
                    }
                }
                WixUx.Model.Engine.StringVariables["websiteProtocol"] = _webSiteProtocol;
                return _webSiteProtocol;
            }
        }

        public bool Canceled
        {
            get { return _canceled; }
            set { UpdateOnChangeAndRaise(ref _canceled, value); }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value) return;
                _message = value;
                OnPropertyChanged("Message");
                
            }
        }

        public string NextMessage
        {
            get { return _nextMessage; }
            set { UpdateOnChangeAndRaise(ref _nextMessage, value); }
        }
        
        public string InstalledVersion
        {
            get { return _installedVersion; }
            set { UpdateOnChangeAndRaise(ref _installedVersion, value); }
        }

        public string CheckingStepDescription
        {
            get { return _checkingStepDescription; }
            set { UpdateOnChangeAndRaise(ref _checkingStepDescription, value); }
        }

        public string CheckingNextStepDescription
        {
            get { return _checkingNextStepDescription; }
            set { UpdateOnChangeAndRaise(ref _checkingNextStepDescription, value); }
        }

        /// <summary>
        /// Also notifies IsCheckingErrored, which is derived from this text.
        /// </summary>
        public string CheckingError {
            get { return _checkingError; }
            set { UpdateOnChangeAndRaise(ref _checkingError, value, "CheckingError", "IsCheckingErrored"); }
        }

        public bool IsCheckingErrored { get { return !string.IsNullOrWhiteSpace(CheckingError); } }
        public bool RunPrism { get { return true; } }



        /// <summary>
        /// Writes 1 or 0 to the engine variable remove_prism_data on every assignment, even when
        /// the value is unchanged. When this is true, ApplyComplete deletes the company data folder
        /// after an uninstall apply, whether or not it succeeded.
        /// </summary>
        public bool IsRemovingUserData
        {
            get { return _isRemovingUserData; }
            set
            {
                if (value)
                    WixUx.Model.Engine.StringVariables["remove_prism_data"] = "1";
                else
                    WixUx.Model.Engine.StringVariables["remove_prism_data"] = "0";

                UpdateOnChangeAndRaise(ref _isRemovingUserData, value);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { UpdateOnChangeAndRaise(ref _errorMessage, value); }
        }

        public string SupportArticleURL
        {
            get { return _supportArticleURL; }
            set { UpdateOnChangeAndRaise(ref _supportArticleURL, value); }
        }

        /// <summary>
        /// Progress only moves forward: the new value is the larger of the current and requested
        /// values, clamped to 0..100. With 40 shown, setting 30 keeps 40 and setting 130 gives 100.
        /// To restart from 0, TryAgainCommand and IntallIISExpressCommand write the field directly
        /// through UpdateOnChangeAndRaise.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set { UpdateOnChangeAndRaise(ref _progress, IntoBounds(0, 100, Math.Max(_progress, value))); }
        }

        /// <summary>
        /// Same forward-only rule as Progress, applied to the post-install test bar.
        /// </summary>
        public int CheckingProgress
        {
            get { return _checkingProgress; }
            set { UpdateOnChangeAndRaise(ref _checkingProgress, IntoBounds(0, 100, Math.Max(_checkingProgress, value))); }
        }

        public long DownloadedProgress
        {
            get { return _downloadedProgress; }
            set { UpdateOnChangeAndRaise(ref _downloadedProgress, value); }
        }

        public long TotalDownloadedProgress
        {
            get { return _totalDownloadedProgress; }
            set { UpdateOnChangeAndRaise(ref _totalDownloadedProgress, value); }
        }

        /// <summary>
        /// Same forward-only rule. ApplyCacheProgress reads this field as a floor for download
        /// percentages.
        /// </summary>
        public int CacheProgress
        {
            get { return _cacheProgress; }
            set { UpdateOnChangeAndRaise(ref _cacheProgress, IntoBounds(0, 100, Math.Max(_cacheProgress, value))); }
        }

        public int ExecuteProgress
        {
            get { return _executeProgress; }
            set { UpdateOnChangeAndRaise(ref _executeProgress, IntoBounds(0, 100, Math.Max(_executeProgress, value))); }
        }

        /// <summary>
        /// Also copies the flag into WixUx.IsUpgrade.
        /// </summary>
        public bool Upgrade
        {
            get { return _upgrade; }
            set
            {
                UpdateOnChangeAndRaise(ref _upgrade, value);
                WixUx.IsUpgrade = value;
            }
        }
        public bool NotUpgrade
        {
            get { return _notUpgrade; }
            set { UpdateOnChangeAndRaise(ref _notUpgrade, value); }
        }
        public bool Downgrade
        {
            get { return _downgrade; }
            set { UpdateOnChangeAndRaise(ref _downgrade, value); }
        }
        public bool UpgradeDisabled
        {
            get { return _uppgradeDisabled; }
            set { UpdateOnChangeAndRaise(ref _uppgradeDisabled, value); }
        }
        public bool Installed
        {
            get { return _installed; }
            set { UpdateOnChangeAndRaise(ref _installed, value); }
        }

        public bool CleanInstall
        {
            get { return _cleanInstalled; }
            set { UpdateOnChangeAndRaise(ref _cleanInstalled, value); }
        }

        public string Warning_LowRAM
        {
            // Formats RamCounter with two decimals and a dot, whatever the user's culture.
            get { return string.Format(Validation.warning_16Ram, PrismSetupEnvironment.RamCounter.ToString("0.00", CultureInfo.InvariantCulture)); }
        }
        public ICommand LicenseCommand
        {
            get
            {
                if (_licenseCommand == null)
                {
                    // The license link is enabled only while the detected state is DetectedAbsent.
                    _licenseCommand = new RelayCommand(param => LaunchLicense(), param => _state == InstallationState.DetectedAbsent);
                }

                return _licenseCommand;
            }
        }

        /// <summary>
        /// Evaluates the command's CanExecute at the moment of reading.
        /// </summary>
        public bool LicenseEnabled
        {
            get { return LicenseCommand.CanExecute(this); }
        }

        public ICommand CloseCommand { get { return _root.CloseCommand; } }
        public ICommand ProceedCommand { get { return _root.ProceedCommand; } }
        public ICommand CancelCommand { get { return _root.CancelCommand; } }

        public ICommand InstallCommand
        {
            get
            {
                if (_installCommand == null)
                {
                    // Enabled for a new install, which is DetectedAbsent, or whenever an upgrade
                    // was detected.
                    _installCommand = new RelayCommand(InstallCommandExecute, param => _state == InstallationState.DetectedAbsent || Upgrade);
                }

                return _installCommand;
            }
        }

        /// <summary>
        /// Setting State to Applying runs the setter's installer-busy and pending-reboot gates. If
        /// both pass, it continues with the process and disk checks, which end in Plan.
        /// </summary>
        public void InstallCommandExecute(object parameter)
        {
            WixUx.Model.Engine.Log(LogLevel.Verbose, "InstallationState.Applying starting:");
            State = InstallationState.Applying;
        }

        public ICommand RepairCommand
        {
            get
            {
                if (_repairCommand == null)
                {
                    // Repair and Modify both switch LaunchAction to Modify before entering
                    // Applying, so StepIntoInsufficientDiskSpace later plans a Modify. Repair is
                    // also available during an upgrade; Modify is available only when installed.
                    _repairCommand = new RelayCommand(param =>
                                                      {
                                                          LaunchAction = LaunchAction.Modify;
                                                          State = InstallationState.Applying;
                                                      },
                        param => Installed || Upgrade);
                }
                return _repairCommand;
            }
        }

        public ICommand ModifyCommand
        {
            get
            {
                if (_modifyCommand == null)
                {
                    _modifyCommand = new RelayCommand(param =>
                                                      {
                                                          LaunchAction = LaunchAction.Modify;
                                                          State = InstallationState.Applying;
                                                      }
                                                     , param => Installed);
                }

                return _modifyCommand;
            }
        }

        public ICommand UninstallCommand
        {
            get
            {
                if (_uninstallCommand == null)
                {
                    // Available only when the engine was started with the Uninstall action.
                    _uninstallCommand = new RelayCommand(UninstallCommandExecute, param => LaunchAction.Uninstall == WixUx.Model.Command.Action);
                }
                return _uninstallCommand;
            }
        }

        /// <summary>
        /// Deletes the saved feature selection so that a later install starts from the embedded
        /// default, then plans the uninstall directly. This path does not go through State =
        /// Applying, so the busy, reboot, process and disk checks are not run.
        /// </summary>
        public void UninstallCommandExecute(object parameter)
        {
            if (File.Exists(_featureFile))
            {
                File.Delete(_featureFile);
            }
            Plan(LaunchAction.Uninstall);
        }

        public ICommand TryAgainCommand
        {
            get
            {
                if (_tryAgainCommand == null)
                {
                    // Writes _progress straight to 0, because the Progress setter never lowers the
                    // value. After a connectivity error it restarts the apply chain; after any
                    // other failure it returns to the state that detection chose, which re-runs
                    // that state's setter branch. The command is enabled on a non-downgrade
                    // failure, during checking, or while a connectivity error is flagged.
                    _tryAgainCommand = new RelayCommand(param =>
                                                        {
                                                            UpdateOnChangeAndRaise(ref _progress, 0, "Progress");
                                                            if (IsConnectvityError)
                                                            {
                                                                IsConnectvityError = false;
                                                                State = InstallationState.Applying;
                                                            }
                                                            else
                                                            {
                                                                State = _detectedStep;
                                                            }
                                                        },
                        param => (!Downgrade && _state == InstallationState.Failed) || _state == InstallationState.Checking || IsConnectvityError);
                }

              return _tryAgainCommand;
            }
        }

        public ICommand IntallIISExpressCommand
        {
            get
            {
                if (_intallIISExpressCommand == null)
                {
                    // Selects IIS Express instead of full IIS, resets progress to 0 and restarts
                    // the apply chain.
                    _intallIISExpressCommand = new RelayCommand(param =>
                                                                {
                                                                    UpdateOnChangeAndRaise(ref _progress, 0, "Progress");
                                                                    FeatureTreeInstallation.SetFeatureSelected("IIsExpressFeature", true);
                                                                    FeatureTreeInstallation.SetFeatureSelected("IIsFeature", false);
                                                                    State = InstallationState.Applying;
                                                                },
                        param => (!Downgrade && _state == InstallationState.Failed) || _state == InstallationState.Checking);
                }

                return _intallIISExpressCommand;
            }
        }

        public ICommand TestAgainCommand
        {
            get
            {
                if (_testAgainCommand == null)
                {
                    // Runs the post-install checks again from the current test, with all retry
                    // counts reset.
                    _testAgainCommand = new RelayCommand(param =>
                                                         {
                                                             StepIntoCheckingComponents();
                                                         },
                        param => _state == InstallationState.Checking
                        );
                }

                return _testAgainCommand;
            }
        }

        public ICommand SkipCheckCommand
        {
            get
            {
                if (_skipCheckCommand == null)
                {
                    // Leaves the post-install checks and moves straight to Applied. The command is
                    // always enabled.
                    _skipCheckCommand = new RelayCommand(p =>
                                                         {
                                                             var additionalTrackingEvents = new List<KeyValuePair<string, string>>() {
                                                                   new KeyValuePair<string, string>("error", string.Format("\"test components\"")) 
                                                             };
                                                             additionalTrackingEvents.AddRange(Prism.Setup.UX.Model.InstallationReportModel.CommonStpEndTrackingAtr(this));
                                                             State = InstallationState.Applied;
                                                         },
                        p => true
                        );
                }

                return _skipCheckCommand;
            }
        }
        public ICommand ContinueWithLowRAM
        {
            get {
                if (_continueWithLowRAMCommand == null) {
                    _continueWithLowRAMCommand = new RelayCommand(ContinueWithLowRAMExecute);
                }
                return _continueWithLowRAMCommand;
            }
        }

        /// <summary>
        /// Clearing LowRAM also notifies CanContinue, which becomes true.
        /// </summary>
        public void ContinueWithLowRAMExecute(object parameter) {
            WixUx.Model.Engine.Log(LogLevel.Verbose, "Continue with Low RAM");
            LowRAM = false;
        }

        /// <summary>
        /// Entering Applying is refused, with a message box and no state change, when
        /// RootViewModel.IsMsiExecAvailable(15) returns false or a system reboot is pending. The
        /// branches below run on every assignment, even when the value does not change, so
        /// assigning Checking again re-runs the tests.
        /// </summary>
        public InstallationState State
        {
            get { return _state; }
            set
            {
                if (value == InstallationState.Applying)
                {
                    if (!RootViewModel.IsMsiExecAvailable(15))
                    {
                        WixUx.Model.Engine.Log(LogLevel.Error, Installing.txt_WindowsInstallerBusy);
                        MessageBox.Show(Installing.txt_WindowsInstallerBusy);
                        return;
                    }

                    if (RootViewModel.SystemRebootPending())
                    {
                        WixUx.Model.Engine.Log(LogLevel.Error, Installing.txt_PendingRebootDetected);
                        MessageBox.Show(Installing.txt_PendingRebootDetected);
                        return;
                    }
                }
                // The previous state is kept so that StepIntoAdvanced can offer a way back to it.
                var prevState = _state;
                UpdateOnChangeAndRaise(ref _state, value);
                if (value == InstallationState.AdvanceInstallation)
                {
                    StepIntoAdvanced(prevState);
                }

                if (value == InstallationState.Checking)
                {
                    StepIntoCheckingComponents();
                }

                if (value == InstallationState.Applied)
                {
                    StepIntoCompleted();
                }

                if (value == InstallationState.Applying)
                {
                    // Clears the error flags and texts of a previous attempt by writing the fields
                    // directly, so no change notification is raised for these resets.
                    _isExecutionStarted = false;
                    _isIISError = false;
                    _isInstalationError = false;
                    _isConnectvityError = false;
                    _errorMessage = string.Empty;
                    _supportArticleURL = string.Empty;
                    StepIntoRunningProcesses();
                }
                // On failure it logs the message, copies the log files, and sends a failure
                // tracking event with the error and the download counters; an error while
                // reporting is only logged. Without a full UI the installer then exits with 1.
                if (value == InstallationState.Failed)
                {
                    WixUx.Model.Engine.Log(LogLevel.Error, ErrorMessage);
                    RootViewModel.CopyLogFiles(5);
                    try
                    {
                        var additionalTrackingEvents = new List<KeyValuePair<string, string>>() {
                                                                   new KeyValuePair<string, string>("error", Newtonsoft.Json.JsonConvert.ToString(ErrorMessage) ),
                                                                   new KeyValuePair<string, string>("downloadPrecentage", string.Format("\"{0} - {1}\"", DownloadedProgress, TotalDownloadedProgress) )
                        };
                        additionalTrackingEvents.AddRange(Prism.Setup.UX.Model.InstallationReportModel.CommonStpEndTrackingAtr(this));
                        Model.InstallationReportModel.SendTrackAsync("err", "stp_end", "stp_fail",
                            additionalTrackingEvents);
                    }
                    catch (Exception reportError)
                    {
                        WixUx.Model.Engine.Log(LogLevel.Error, string.Format("Could not report failure, error occurred: {0}", reportError.Message));
                    }
                    if (WixUx.Model.Command.Display != Display.Full)
                    {
                        RootViewModel.ExitInstaller(1);
                    }
                }
            }
        }

        public AdvancedViewModel AdvancedViewModel
        {
            get { return _advancedViewModel; }
            set { UpdateOnChangeAndRaise(ref _advancedViewModel, value); }
        }

        public LicenseViewModel LicenseViewModel
        {
            get { return _licenseViewModel; }
            set { UpdateOnChangeAndRaise(ref _licenseViewModel, value); }
        }

        public WelcomeScreenViewModel WelcomeScreenViewModel
        {
            get { return _welcomeScreenViewModel; }
            set { UpdateOnChangeAndRaise(ref _welcomeScreenViewModel, value); }
        }

        /// <summary>
        /// Creates an AdvancedViewModel for the current state if none exists, then reports whether
        /// either of the two runnable applications it tracks is selected.
        /// </summary>
        public bool IsRunnableAppSelected
        {
            get
            {
                if (AdvancedViewModel == null) { AdvancedViewModel = new AdvancedViewModel(this, _state); }
                return AdvancedViewModel.IsElatiCubeManagerSelected || AdvancedViewModel.IsBIStudioSelected;
            }
        }

        public CompletedViewModel CompletedViewModel
        {
            get { return _completedViewModel; }
            set { UpdateOnChangeAndRaise(ref _completedViewModel, value); }
        }
        
        /// <summary>
        /// Will update rootviewmodel link. This is due to navigating backwards when reactivating license.
        /// </summary>
        /// <param name="rvm">New RootViewModel</param>
        public void UpdateRoot(RootViewModel rvm)
        {
            _root = rvm;
        }

        /// <summary>
        /// Starts a check run: clears the shown step and error, warms up IIS, then runs the tests
        /// from _checkedCounter onward.
        /// </summary>
        private void StepIntoCheckingComponents()
        {
            ResetCheckingIndications();
            IISFunctions.WarmupIIS();
            CheckComponents();
        }

        /// <summary>
        /// Runs Tests one at a time. Each test executes on a Task, and its completion callback
        /// calls CheckComponents again, so the chain continues from inside that callback. When the
        /// counter has passed the last test, a non-full display exits with 0 and State moves to
        /// Applied.
        /// </summary>
        private void CheckComponents()
        {
            if (!(_checkedCounter < Tests.Count))
            {
                if (WixUx.Model.Command.Display != Display.Full)
                {
                    RootViewModel.ExitInstaller(0);
                }
                State = InstallationState.Applied;
                return;
            }

            // The index is copied into i so that the callback keeps addressing this test even
            // after _checkedCounter moves on.
            var i = _checkedCounter;
            // Progress is (i + 1) / (count + 1) of 100, so the bar does not reach 100 during a
            // run. With 3 tests, the first shows 25, the second 50 and the third 75.
            double scale = (i + 1.0) / (Tests.Count + 1.0);
            scale *= 100;
            CheckingProgress = Convert.ToInt32(scale);
            CheckingStepDescription = Tests[i].Title;

            if (i + 1 < Tests.Count)
            {
                CheckingNextStepDescription = String.Format(Localized.Checking.txt_next, Tests[i+1].Title);
            }else
            {
                CheckingNextStepDescription = string.Empty;
            }

            Task.Factory.StartNew(() => Tests[i].Execute(passed =>
                {
                    // A failed test counts a retry, reports the error and waits RetryWaitTime
                    // seconds. It runs again while MaxRetryCount is greater than RetryCount. With
                    // MaxRetryCount 3 the test runs at most three times, because the third failure
                    // makes RetryCount 3.
                    if (!passed)
                    {
                        Tests[i].RetryCount++;
                        sendErrorTracking(Tests[i].TrackingErrorMessage);
                        Thread.Sleep(TimeSpan.FromSeconds(Tests[i].RetryWaitTime));
                        if (Tests[i].MaxRetryCount > Tests[i].RetryCount)
                        {
                            WixUx.Model.Engine.Log(LogLevel.Verbose, String.Format("Retrying test {0}, retry {1} of {2}"
                                    , Tests[i].ClassName, Tests[i].RetryCount, Tests[i].MaxRetryCount));
                            CheckComponents();
                        }else
                        {
                            WixUx.Model.Engine.Log(LogLevel.Verbose, String.Format("Test {0}, max retry count of {1} reached "
                                   , Tests[i].ClassName, Tests[i].MaxRetryCount));                            
                            // Once the retries are used up, the error is shown. In full display
                            // the chain stops here until TestAgainCommand or SkipCheckCommand is
                            // used; otherwise the failed test is skipped and the next one runs.
                            CheckingError = Tests[i].ErrorMessage;
                            if (WixUx.Model.Command.Display != Display.Full)
                            {
                                _checkedCounter++;
                                CheckComponents();
                            }
                        }                        
                    }
                    else
                    {
                        if (i + 1 <= Tests.Count)
                        {
                            // A passed test moves the counter on and starts the next test.
                            _checkedCounter++;
                            CheckComponents();
                        }
                    }
                }));
        }

        /// <summary>
        /// Sends a failure tracking event with the JSON-quoted message and the common attributes.
        /// Any exception is only logged.
        /// </summary>
        private void sendErrorTracking(string errorMessage)
        {
            try
            {
                var additionalTrackingEvents = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("error", Newtonsoft.Json.JsonConvert.ToString(errorMessage))
                };
                additionalTrackingEvents.AddRange(Prism.Setup.UX.Model.InstallationReportModel.CommonStpEndTrackingAtr(this));
                Model.InstallationReportModel.SendTrackAsync("err", "stp_end", "stp_fail",
                    additionalTrackingEvents);

            }
            catch (Exception reportError)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, reportError.Message);
            }
        }

        /// <summary>
        /// Resets the shown texts and every test's RetryCount, so each test gets its full retry
        /// allowance again. _checkedCounter is left unchanged.
        /// </summary>
        private void ResetCheckingIndications()
        {
            CheckingNextStepDescription = string.Empty;
            CheckingStepDescription = string.Empty;
            CheckingProgress = 0;
            CheckingError = string.Empty;
            Tests.ForEach(test => 
            {
                test.RetryCount = 0;
            });
        }
                
        /// <summary>
        /// Creates the completion screen's view model each time State becomes Applied.
        /// </summary>
        public void StepIntoCompleted()
        {
            CompletedViewModel = new CompletedViewModel(this);
        }

        /// <summary>
        /// First step of the apply chain. setIIsVar runs first, so the IIS feature choice and
        /// engine variables are set before planning. After the first pass
        /// IsProcessRunningSkippedOnce is true, so later calls go straight to
        /// StepOutOfRunningProcesses. Otherwise a snapshot of matching processes decides between
        /// moving on and polling until they close.
        /// </summary>
        public void StepIntoRunningProcesses() {
            setIIsVar();
            if (IsProcessRunningSkippedOnce) {
                StepOutOfRunningProcesses();
            } else {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "StepIntoRunningProcesses;");
                PrismRunningProcess = new PrismProcesses(true);
                IsProcessRunning = PrismRunningProcess.Count > 0;
                WixUx.Model.Engine.Log(LogLevel.Verbose, "IsProcessRunning: Count:" + PrismRunningProcess.Count.ToString(CultureInfo.InvariantCulture));
                // _isExecutionStarted was reset when State became Applying, so a first pass that
                // finds no running processes moves on at once.
                if (!IsProcessRunning && !_isExecutionStarted) {
                    EndListeningToRunningProcesses();
                    StepOutOfRunningProcesses();
                } else {
                    ListenToRunningProcesses();
                }
            }
        }

        /// <summary>
        /// Starts at most one polling timer, ticking every TimerTick seconds on WixUx.Dispatcher. A
        /// call while a timer is running does nothing.
        /// </summary>
        public void ListenToRunningProcesses()
        {
            if (_timer != null && _timer.IsEnabled)
            {
                return;
            }
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(TimerTick), DispatcherPriority.Normal,
              ProcessesTimerTick, WixUx.Dispatcher);
            _timer.Start();
        }

        /// <summary>
        /// Each tick rebuilds the list of running processes marked IsPrompting. When none remain,
        /// polling stops and the chain moves on. Otherwise PrismRunningProcess is updated in place
        /// by Name, adding new processes and removing closed ones, so the bound list changes
        /// without being replaced.
        /// </summary>
        public void ProcessesTimerTick(object sender, EventArgs e)
        {
            // A tick that cannot take _lock at once returns, so slow ticks do not pile up.
            if (!System.Threading.Monitor.TryEnter(_lock)) {
                return;
            }
            var prismRunningProcesses = new PrismProcesses(false).Where(p => p.IsPrompting).ToList();
            var promptingRunningProcesses = prismRunningProcesses.Where(p => p.IsRunning).ToList();
            if (promptingRunningProcesses.Count == 0)
            {
                EndListeningToRunningProcesses();
                StepOutOfRunningProcesses();
                System.Threading.Monitor.Exit(_lock);
                return;
            }
            promptingRunningProcesses.Where(pnew => !PrismRunningProcess.Any(p => p.Name == pnew.Name)).ToList().ForEach(pnew => PrismRunningProcess.Add(pnew));
            PrismRunningProcess.Where(pold => !promptingRunningProcesses.Any(pnew => pnew.Name == pold.Name)).ToList().ForEach(pold => PrismRunningProcess.Remove(pold));
            System.Threading.Monitor.Exit(_lock);
        }

        /// <summary>
        /// Stops the timer and drops it, so ListenToRunningProcesses can start a new one. Does
        /// nothing when no timer exists.
        /// </summary>
        private void EndListeningToRunningProcesses()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// Leaves the process step: stops polling, clears the list and marks the step as passed.
        /// Only the first call after entering Applying, while _isExecutionStarted is false,
        /// continues to the disk check. Later calls, such as a late timer tick, only clean up.
        /// </summary>
        public void StepOutOfRunningProcesses()
        {
            if (!IsProcessRunningSkippedOnce)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "StepOutOfRunningProcesses: Count:" + PrismRunningProcess.Count.ToString(CultureInfo.InvariantCulture));
            }
            EndListeningToRunningProcesses();
            IsProcessRunning = false;
            PrismRunningProcess = null;
            IsProcessRunningSkippedOnce = true;
            if (!_isExecutionStarted)
            { 
                WixUx.Model.Engine.Log(LogLevel.Verbose, "ExecutionStarted:");
                _isExecutionStarted = true;
                StepIntoInsufficientDiskSpace();                
            }
        }

        /// <summary>
        /// When space is short, it sets IsInsufficientDiskSpace and waits for
        /// CheckDiskSpaceCommand. When space is enough, it clears the flag and plans LaunchAction,
        /// and the PlanComplete handler then starts the apply.
        /// </summary>
        public void StepIntoInsufficientDiskSpace()
        {
            WixUx.Model.Engine.Log(LogLevel.Verbose, "StepIntoInsufficientDiskSpace");
            if (!CheckEnoughDriveSpace())
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "IsInsufficientDiskSpace is " + IsInsufficientDiskSpace);
                IsInsufficientDiskSpace = true;
            }
            else
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "Enough disk space, continuing..");
                IsInsufficientDiskSpace = false;
                Plan(LaunchAction);
            }
        }

        /// <summary>
        /// Checks only when the folder in mongoDataPath exists and the folder in repositoryDataPath
        /// does not. The requirement is twice the first folder's size plus 3,000,000,000 bytes,
        /// compared with the free space on C:. Example: 5,000,000,000 bytes of data need
        /// 13,000,000,000; with 10,000,000,000 free the check fails and DiskSpaceRequired becomes
        /// 12.1GB. Any exception, such as an unreadable folder, is logged and counts as enough
        /// space.
        /// </summary>
        private bool CheckEnoughDriveSpace()
        {
            var mongoDataPath = @"C:\ProgramData\Fenbeno\PrismWeb\DB\Prod";
            var repositoryDataPath = @"C:\ProgramData\Fenbeno\PrismWeb\Repository";
            var DriveName = @"C:\";
            var enoughDriveSpace = true;
            
            WixUx.Model.Engine.Log(LogLevel.Verbose, "Checking drive space.");

            try
            {
                if (Directory.Exists(mongoDataPath) && !Directory.Exists(repositoryDataPath))
                {
                    var mongoDBSize = DirSize(new DirectoryInfo(mongoDataPath));
                    mongoDBSize = mongoDBSize*2;
                    mongoDBSize = mongoDBSize + 3000000000;

                    WixUx.Model.Engine.Log(LogLevel.Verbose, "Mongo required size: " + mongoDBSize);

                    // GetTotalFreeSpace returns -1 when drive C: is missing or not ready, so any
                    // positive requirement then exceeds it and the check fails.
                    var freeDiskSpace = GetTotalFreeSpace(DriveName);

                    WixUx.Model.Engine.Log(LogLevel.Verbose, "C: Drive available space: " + freeDiskSpace);

                    if (mongoDBSize > freeDiskSpace)
                    {
                        WixUx.Model.Engine.Log(LogLevel.Verbose, "Not enough disk space.");
                        enoughDriveSpace = false;
                        DiskSpaceRequired = BytesToGBString(mongoDBSize);
                    }
                }
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "Error: " + e.Message);
            }

            return enoughDriveSpace;
        }

        private string BytesToGBString(long bytesToConvert)
        {
            // Whole gigabytes use 1024-based division. The digit after the dot is the leftover
            // megabytes in tenths of a gigabyte, 0 to 9. Example: 7,000,000,000 bytes gives
            // "6.5GB", from 6 GB plus 531 MB, and 531 * 10 / 1024 = 5.
            var valueGB = (bytesToConvert / 1024 / 1024 / 1024).ToString();
            var valueDecimal = (bytesToConvert / 1024 / 1024 % 1024 * 10 / 1024).ToString();
            return string.Format("{0}.{1}GB", valueGB, valueDecimal);
        }

        /// <summary>
        /// Sums file lengths recursively. A folder that cannot be listed throws, and
        /// CheckEnoughDriveSpace catches that.
        /// </summary>
        private  long DirSize(DirectoryInfo d)
        {
            long size = 0;
            // Add file sizes.
            FileInfo[] files = d.GetFiles();
            foreach (FileInfo fi in files)
            {
                size = size + fi.Length;
            }

            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                size = size + DirSize(di);
            }
            return size;
        }

        /// <summary>
        /// Matches the drive by its exact Name, which has the form C:\ with a trailing backslash,
        /// and skips drives that are not ready. Returns -1 when no drive matches.
        /// </summary>
        private long GetTotalFreeSpace(string driveName)
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }
        /// <summary>
        /// Hooks each bootstrapper event this class handles to its handler. The constructor calls
        /// this once.
        /// </summary>
        private void Register()
        {
            WixUx.Model.Bootstrapper.DetectBegin += DetectBegin;
            WixUx.Model.Bootstrapper.DetectRelatedBundle += DetectedRelatedBundle;
            WixUx.Model.Bootstrapper.DetectPackageComplete += DetectedPackage;
            WixUx.Model.Bootstrapper.DetectComplete += DetectComplete;
            WixUx.Model.Bootstrapper.PlanPackageBegin += PlanPackageBegin;
            WixUx.Model.Bootstrapper.PlanPackageComplete += BootstrapperPlanPackageComplete;
            WixUx.Model.Bootstrapper.PlanComplete += PlanComplete;
            WixUx.Model.Bootstrapper.CacheAcquireProgress += ApplyCacheProgress;
            WixUx.Model.Bootstrapper.ApplyBegin += ApplyBegin;
            WixUx.Model.Bootstrapper.ExecuteProgress += ApplyExecuteProgress;
            WixUx.Model.Bootstrapper.Progress += ApplyProgress;
            WixUx.Model.Bootstrapper.ExecuteMsiMessage += ExecuteMsiMessage;
            WixUx.Model.Bootstrapper.Error += ExecuteError;
            WixUx.Model.Bootstrapper.ResolveSource += ResolveSource;
            WixUx.Model.Bootstrapper.ApplyComplete += ApplyComplete;
            WixUx.Model.Bootstrapper.PlanMsiFeature += BootstrapperPlanMsiFeature;
            WixUx.Model.Bootstrapper.CacheAcquireComplete += BootstrapperCacheAcquireComplete;
            
        }

        /// <summary>
        /// Hooks MonitorHelper's handlers to the cache, apply and package execution events. Before
        /// that it gives MonitorHelper the shared _packageListPre dictionary and the
        /// AdvancedViewModel instance that is current at this moment.
        /// </summary>
        private void RegisterMonitor()
        {
            MonitorHelper.Instance.setPackageListPre(_packageListPre);
            MonitorHelper.Instance.setAdvancedViewModel(AdvancedViewModel);
            WixUx.Model.Bootstrapper.CacheAcquireProgress += MonitorHelper.Instance.ApplyCacheAcquireProgressMonitorEvent;
            WixUx.Model.Bootstrapper.CacheAcquireComplete += MonitorHelper.Instance.ApplyCacheAcquireCompleteMonitorEvent;
            WixUx.Model.Bootstrapper.ApplyBegin += MonitorHelper.Instance.ApplyBeginInstallationMonitorEvent;
            WixUx.Model.Bootstrapper.ApplyComplete += MonitorHelper.Instance.ApplyCompleteInstallationCompleteMonitorEvent;
            WixUx.Model.Bootstrapper.ExecutePackageBegin += MonitorHelper.Instance.ApplyExecutePackageBeginMonitorEvent;
            WixUx.Model.Bootstrapper.ExecutePackageComplete += MonitorHelper.Instance.ApplyExecutePackageCompleteMonitorEvent;
            WixUx.Model.Bootstrapper.CacheVerifyComplete += MonitorHelper.Instance.ApplyBootstrapperCacheVerifyCompleteMonitorEvent;
        }
        /// <summary>
        /// The format string contains only {0}, so ProductName is Brand.brand_company. Two names
        /// are recorded per planned package: one with _ followed by the package id, and one with
        /// RollbackLog_ followed by the package id.
        /// </summary>
        private void BootstrapperPlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            string ProductName = string.Format("{0}", Brand.brand_company, Brand.brand);
            _logVariables.Add(ProductName + "_" + e.PackageId);
            _logVariables.Add(ProductName + "RollbackLog_" + e.PackageId);
        }

        /// <summary>
        /// A failed acquire flags a connectivity error; ApplyComplete turns that into the
        /// connection message, and TryAgainCommand answers it with a new apply. A successful
        /// acquire zeroes the download counters for the next package.
        /// </summary>
        private void BootstrapperCacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            if (!e.Status.Succeeded())
            {
                IsConnectvityError = true;
            }
            else
            {
                DownloadedProgress = 0;
                TotalDownloadedProgress = 0;
            }
        }
        
        /// <summary>
        /// Builds a new AdvancedViewModel that knows which state to return to.
        /// </summary>
        private void StepIntoAdvanced(InstallationState rollbackState)
        {
            AdvancedViewModel = new AdvancedViewModel(this, rollbackState);
        }

        /// <summary>
        /// Refreshes the welcome screen before switching to it.
        /// </summary>
        public void StepBackToPreWelcome()
        {
            WelcomeScreenViewModel.Refresh();
            State = InstallationState.PreWelcomeScreen;
        }
        /// <summary>
        /// Loads FeatureTreeInstallation, preferring the saved _featureFile over the embedded
        /// resource. A missing resource, or a tree or InstallationTypes that is null, sets the
        /// no-privilege message and State Failed; the Failed handler also reports and, without a
        /// full UI, exits. Outside uninstall, an exception in full display shows an error box and
        /// exits with -1; in any other case it is only logged.
        /// </summary>
        private void Deserialize()
        {
            try
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "FeatureFile:" + _featureFile);

                Stream stream;

                if (File.Exists(_featureFile))
                {
                    WixUx.Model.Engine.Log(LogLevel.Verbose, " File exsist FeatureFile:" + _featureFile);
                    stream = new FileStream(_featureFile, FileMode.Open);
                }
                else
                {
                    WixUx.Model.Engine.Log(LogLevel.Verbose, " File not exsist FeatureFile:" + _featureFile);
                    stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(FeatureTreeEmbededResource);
                }

                if (stream != null)
                {
                    WixUx.Model.Engine.Log(LogLevel.Verbose, "Load File into stream:" + _featureFile);
                    var featureSerial = new XmlSerializer(typeof(FeatureTree.FeatureTree));
                    using (stream)
                        FeatureTreeInstallation = (FeatureTree.FeatureTree)featureSerial.Deserialize(stream);
                    WixUx.Model.Engine.Log(LogLevel.Verbose, "FeatureTreeInstallation:" + FeatureTreeInstallation.InstallationTypes.Count.ToString(CultureInfo.InvariantCulture));
                    if (FeatureTreeInstallation == null || FeatureTreeInstallation.InstallationTypes == null)
                    {
                        ErrorMessage = Validation.txt_Noprivilege;
                        State = InstallationState.Failed;
                    }

                    // WixUx.BigDataCommandLine swaps PrismServerFeature for PrismServerBDFeature,
                    // overriding the loaded selection.
                    if (WixUx.BigDataCommandLine)
                    {
                        FeatureTreeInstallation.SetFeatureSelected("PrismServerBDFeature", true);
                        FeatureTreeInstallation.SetFeatureSelected("PrismServerFeature", false);
                    }
                }
                else
                {
                    WixUx.Model.Engine.Log(LogLevel.Verbose, "StreamResource != null:" + _featureFile);
                    ErrorMessage = Validation.txt_Noprivilege;
                    State = InstallationState.Failed;
                }
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "StreamResource" + e.Message);
                if (LaunchAction.Uninstall != WixUx.Model.Command.Action)
                {
                    if (WixUx.Model.Command.Display == Display.Full)
                    {
                        MessageBox.Show(Validation.txt_Noprivilege, "can't run setup", MessageBoxButton.OK, MessageBoxImage.Error);
                        RootViewModel.ExitInstaller(-1);
                    }
                }
            }
        }

         #region ImportSamples /NoSamples
        /// <summary>
        /// Turns two command-line switches into engine variables set to 0 or 1. Nosamples sets
        /// importSamples to 0 and NoMongoBackup sets backupMongoDataVar to 0; both variables
        /// default to 1.
        /// </summary>
        public static void ImportAllEcubeSamples()
        {
            if (WixUx.Nosamples)
            {
                WixUx.Model.Engine.StringVariables["importSamples"] = "0";
            }
            else
            {
                WixUx.Model.Engine.StringVariables["importSamples"] = "1";
            }
            if (WixUx.NoMongoBackup)
            {
                WixUx.Model.Engine.StringVariables["backupMongoDataVar"] = "0";
            }
            else
            {
                WixUx.Model.Engine.StringVariables["backupMongoDataVar"] = "1";
            }
        }

        /// <summary>
        /// Runs the file with args, without a window or redirection, and blocks until it exits. A
        /// missing file returns without doing anything.
        /// </summary>
        public static void StartCmdProcess(string file, string args)
        {
            if (!File.Exists(file)) return;
            var psi = new ProcessStartInfo(file);
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = false;
            psi.RedirectStandardOutput = false;
            psi.RedirectStandardError = false;
            psi.CreateNoWindow = true;
            psi.Arguments = args;
            var process = System.Diagnostics.Process.Start(psi);
            process.WaitForExit();
        }

        /// <summary>
        /// Two nulls match and a single null does not. Otherwise the strings match after trimming,
        /// ignoring case; for example, " IIsFeature" and "iisfeature" match.
        /// </summary>
        private static bool IsMatch(string s1, string s2)
        {
            if (s1 == null && s2 == null) return true;
            if (s1 == null || s2 == null) return false;
            return s1.Trim().Equals(s2.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null feature never matches; otherwise its Id is compared with the string rule.
        /// </summary>
        private bool IsMatch(Feature f, string s)
        {
            if (f == null) return false;
            return IsMatch(f.Id, s);
        }
        #endregion
        #region PreDeserialize
        /// <summary>
        /// Loads the same source as Deserialize into _prefeatureTree. Neither the
        /// WixUx.BigDataCommandLine override nor later screen changes are applied to this copy.
        /// Errors are only logged.
        /// </summary>
        private void DeserializePre()
        {
            try
            {
                Stream stream;
                if (File.Exists(_featureFile))
                { 
                    stream = new FileStream(_featureFile, FileMode.Open);
                }
                else
                {
                    stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(FeatureTreeEmbededResource);
                }

                if (stream != null)
                {
                    var featureSerial = new XmlSerializer(typeof(FeatureTree.FeatureTree));
                    using (stream)
                        _prefeatureTree = (FeatureTree.FeatureTree)featureSerial.Deserialize(stream);
                }
                stream.Close();
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, e.Message);
            }
        }
        #endregion
        #region Serialize
        /// <summary>
        /// Creates the company folder if needed and overwrites _featureFile with the current tree.
        /// The writer is opened before the try, so a failure to open the file propagates to the
        /// caller; serialization errors are logged.
        /// </summary>
        public void Serialize()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Directory.CreateDirectory(Path.Combine(path,Brand.brand_company));
            var saveFile = new StreamWriter(_featureFile);
            try
            {
                var featureSerial = new XmlSerializer(typeof(FeatureTree.FeatureTree));
                featureSerial.Serialize(saveFile, FeatureTreeInstallation);
                saveFile.Close();
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Error, e.Message);
            }
            finally
            {
                saveFile.Close();
            }           
        }
        #endregion       
        #region InstallationProgress
        /// <summary>
        /// Clamps num into bLower..bUpper: IntoBounds(0, 100, -5) is 0 and IntoBounds(0, 100, 120)
        /// is 100.
        /// </summary>
        public int IntoBounds(int bLower, int bUpper, int num)
        {
            return Math.Min(bUpper, Math.Max(bLower, num));
        }

        /// <summary>
        /// Reports percent against the first tracked package still under 100, using the current
        /// StepIndication. It does nothing when every tracked package is at 100 or no package is
        /// tracked.
        /// </summary>
        private void ApplyProgress(int percent)
        {
            var name = string.Empty;

            foreach (var val in _packageInstaled)
            {
                if (val.Value < 100)
                {
                    name = val.Key;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(name)) return;

            ApplyProgress(name, percent, StepIndication);
        }

        #region ConvertIDToName

        /// <summary>
        /// Maps a package id to the display name used in progress messages. Exact ids compare
        /// case-sensitively, prefixes ignore case, and the first matching branch wins. Connector_
        /// ids lose their 10-character prefix, get spaces for underscores and a Connector suffix,
        /// so Connector_Sql_Server becomes Sql Server Connector. Unmatched ids are shown unchanged.
        /// </summary>
        private string ConvertIDToName(string id)
        {
            var name = id;
            if (id.Equals("Fenbeno.Oxygen", StringComparison.Ordinal))
            {
                name = Localized.Installing.product_name_license;
            }
            else if (id.Equals("Fenbeno.ECS", StringComparison.Ordinal)
                     || id.Equals("Fenbeno.stopECM", StringComparison.Ordinal)
                     || id.Equals("Fenbeno.startECM", StringComparison.Ordinal))
            {
                name = Localized.Installing.product_name_ecs;
            }
            else if (id.Equals("Fenbeno.Web", StringComparison.Ordinal))
            {
                name = Localized.Installing.product_name_web;
            }
            else if (id.Equals("IISExpressx64", StringComparison.Ordinal)
                     || id.Equals("IISExpressx86", StringComparison.Ordinal)
                     || id.Equals("IISExpress", StringComparison.Ordinal)
                     || id.Equals("urlrewrite2X64", StringComparison.Ordinal)
                     || id.Equals("Fenbeno.stopIIS", StringComparison.Ordinal)
                     || id.Equals("Fenbeno.startIIS", StringComparison.Ordinal)
                     || id.Equals("urlrewrite2X86", StringComparison.Ordinal))
            {
                name = Localized.Installing.product_name_webcomponents;
            }
            else if (id.Equals("Fenbeno.Monitor.Agent", StringComparison.Ordinal))
            {
                name = Localized.Installing.product_name_monitor;
            }
            else if (id.Equals("Fenbeno.House.Keeper", StringComparison.Ordinal))
            {
                name = Localized.Installing.product_name_HouseKeeper;
            }
            else if (id.Equals("fenbenoJVMConnectorsContainer", StringComparison.Ordinal))
            {
                name = Localized.Installing.product_name_jvmcontainer;
            }
            else if (id.Equals("Fenbeno.CLRConnectorsContainer", StringComparison.Ordinal))
            {
                name = Localized.Installing.product_name_clrcontainer;
            }
            else if (id.StartsWith("Connector_", StringComparison.OrdinalIgnoreCase))
            {
                name = id.Substring(10);
                name = name.Replace('_', ' ') + " Connector";
            }
            else if (id.StartsWith("FenbenoSC.", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix is 10 characters long, so the rest of the id becomes the name.
                name = id.Substring(10);
                name = name.Replace('_', ' ');
            }
            else if (id.StartsWith("Fenbeno.", StringComparison.OrdinalIgnoreCase))
            {
                // Ids with this dotted prefix keep the whole id, with every dot turned into a
                // space.
                name = name.Replace('.', ' ');
            }
            return name;
        }
        #endregion
        
        /// <summary>
        /// Only ids in _packageInstaled update the display; for any other id, the percent drives
        /// Progress only during uninstall. The message names the package, or shows the IIS
        /// configuration text while the package whose display name equals Localized.Brand.PackageID
        /// is under 50 percent and SetiisVar is 1. NextMessage names the following key in the
        /// dictionary's enumeration order, and Progress moves forward for non-uninstall runs.
        /// </summary>
        private void ApplyProgress(string id, int percent, StepIndications sIndication)
        {
            if (_packageInstaled == null || _packageInstaled.Count < 1 || !_packageInstaled.ContainsKey(id))
            {
                if (LaunchAction.Uninstall == WixUx.Model.Command.Action)
                {
                    Progress = percent;
                }
                return;
            }
            _packageInstaled[id] = percent;
            StepIndication = sIndication;

            if (sIndication == StepIndications.Installing)
            {
                if (ConvertIDToName(id) == Localized.Brand.PackageID && percent < 50 && WixUx.Model.Engine.StringVariables["SetiisVar"] == "1")
                {
                    Message = string.Format(Installing.message_installing, Localized.Brand.IIsConfiguration);
                }
                else
                {
                    Message = string.Format(Installing.message_installing, ConvertIDToName(id));
                }
            }
            else if (sIndication == StepIndications.Downloading)
            {
                Message = string.Format(Installing.message_downloading, ConvertIDToName(id));
            }
            else
            {
                Message = ConvertIDToName(id);
            }

            var idList = _packageInstaled.Keys.ToList();
            var idIndex = idList.IndexOf(id);

            if (idIndex + 1 < idList.Count)
            {
                NextMessage = ConvertIDToName(idList[idIndex + 1]);
            }
            else
            {
                NextMessage = string.Empty;
            }

            if (LaunchAction.Uninstall != WixUx.Model.Command.Action)
            {
                Progress = percent;
            }
        }

        #endregion

        /// <summary>
        /// Tells bindings to re-read ProceedEnable.
        /// </summary>
        private void NotifyProceedEnable()
        {
            OnPropertyChanged("ProceedEnable");
        }

        /// <summary>
        /// Clears the cancel flag and starts a new detection, which raises the detect events again.
        /// </summary>
        public void Refresh()
        {
            Canceled = false;
            WixUx.Model.Engine.Detect();
        }

        /// <summary>
        /// Opens License.rtf from the folder that holds this assembly.
        /// </summary>
        private void LaunchLicense()
        {
            var dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (dir != null) WixUx.LaunchUrl(Path.Combine(dir, "License.rtf"));
        }

        /// <summary>
        /// Records the planned action, captures the window handle for Apply in full display, and
        /// asks the engine to plan; PlanComplete continues from there. An exception thrown here
        /// shows its message, exits with 1 without a full UI, and sets State to Failed.
        /// </summary>
        private void Plan(LaunchAction action)
        {
            try
            {
                _planAttempted = true;
                _plannedAction = action;

                if (WixUx.Model.Command.Display == Display.Full)
                {
                    _hwnd = WixUx.View == null ? IntPtr.Zero : new System.Windows.Interop.WindowInteropHelper(WixUx.View).Handle;
                }

                Canceled = false;

                WixUx.Model.Engine.Plan(_plannedAction);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                IsInstalationError = true;
                WixUx.Model.Engine.Log(LogLevel.Error, String.Format("ErrorMessage:{0}", e.Message));
                if (WixUx.Model.Command.Display != Display.Full)
                {
                    RootViewModel.ExitInstaller(1);
                }

                State = InstallationState.Failed;
            }
        }

        /// <summary>
        /// Chooses each MSI feature's state outside uninstall. On a fresh install the feature tree
        /// alone decides: selected features become Local and all others Absent. On an installed
        /// product, ProductFeature and selected features become Local, features deselected now but
        /// selected in _prefeatureTree become Absent, and any other feature keeps the state the
        /// engine proposed. ProductFeature can still end up Absent when the current tree deselects
        /// it and _prefeatureTree selects it.
        /// </summary>
        private void BootstrapperPlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            if (LaunchAction.Uninstall != WixUx.Model.Command.Action)
            {
                if (!Installed)
                {
                    e.State = FeatureTreeInstallation.IsFeatureSelected(e.FeatureId) ? FeatureState.Local : FeatureState.Absent;
                }
                else
                {

                    if (e.FeatureId == "ProductFeature")
                    {
                        e.State = FeatureState.Local;
                    }
                    if (FeatureTreeInstallation.IsFeatureSelected(e.FeatureId))
                    {
                        e.State = FeatureState.Local;
                    }
                    else if (!FeatureTreeInstallation.IsFeatureSelected(e.FeatureId)
                        && _prefeatureTree.IsFeatureSelected(e.FeatureId))
                    {
                        e.State = FeatureState.Absent;
                    }
                }
            }
        }

        /// <summary>
        /// A new detection shows Initializing and forgets any earlier plan attempt.
        /// </summary>
        private void DetectBegin(object sender, DetectBeginEventArgs e)
        {
            State = InstallationState.Initializing;
            _planAttempted = false;
        }

        private void DetectedRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            var downgradeVerion = new Version("5.0.0");
            InstalledVersion = e.Version.ToString();
            if (e.Version < downgradeVerion)
            {
                InstalledVersion = String.Format("{0}.{1}.{2}", e.Version.Major, e.Version.Minor, e.Version.Build);
                PerformMigration = true;
            }
            if (e.Operation == RelatedOperation.MajorUpgrade || e.Operation == RelatedOperation.MinorUpdate)
            {
                // NotUpgrade is derived right after, so it is false whenever Upgrade is set here.
                Upgrade = true;
                NotUpgrade = !Upgrade;
                WixUx.Model.Engine.StringVariables["oldBundleVersionVar"] = e.Version.ToString();
                IISFunctions.oldRegToFileConvert();
            }
            if (e.Operation == RelatedOperation.Downgrade)
            {
                if (LaunchAction.Uninstall != WixUx.Model.Command.Action)
                {
                    Downgrade = true;
                    var dgText = BrandTools.Convert(Validation.error_DownGradeDetected, Brand.brand, InstalledVersion);
                    WixUx.Model.Engine.Log(LogLevel.Verbose, dgText);
                    if (WixUx.Model.Command.Display != Display.Full)
                        RootViewModel.ExitInstaller(1);
                }
            }
        }

        /// <summary>
        /// Called once per package. CleanInstall is recomputed on each call from whether
        /// IISFunctions.serviceSettingsFile exists, and during uninstall Installed is forced true.
        /// The detected state is stored in _packageListPre for PreperInstallationProgress and
        /// MonitorHelper.
        /// </summary>
        private void DetectedPackage(object sender, DetectPackageCompleteEventArgs e)
        {
            
            CleanInstall = !File.Exists(IISFunctions.serviceSettingsFile);
            
            // Any present package whose id contains fenbeno, apart from monitor and JRE packages,
            // marks the product as installed. Once true, later packages cannot reset it.
            if (e.PackageId.ToLower().Contains("fenbeno") && !e.PackageId.ToLower().Contains("monitor") && !e.PackageId.ToLower().Contains("fenbenojre"))
            {
                if (!Installed)
                {
                    Installed = e.State == PackageState.Present;
                }
            }
            if (LaunchAction.Uninstall == WixUx.Model.Command.Action)
            {
                Installed = true;
            }
            _packageListPre.Add(e.PackageId, e.State);
        }
        /// <summary>
        /// Decides what happens after detection. Without a full UI, outside uninstall, it activates
        /// a license from the command line, trying user name and password first, then the serial,
        /// then the offline license, and it requires a license; it then plans the command's action
        /// directly. With a full UI it maps the action and detected flags to a state, then runs
        /// blocking checks in a fixed order before opening the welcome, license or chosen screen.
        /// </summary>
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            try
            {
                // Getting the right state
                InstallationState state = InstallationState.Failed;
                // If command is passive we are automaticly assume we want to install/repair/modify.
                if (WixUx.Model.Command.Display != Display.Full)
                {
                    if (LaunchAction.Uninstall != WixUx.Model.Command.Action)
                    {
                        if (!String.IsNullOrWhiteSpace(WixUx.UserName) && !String.IsNullOrWhiteSpace(WixUx.Password))
                        {
                            try
                            {                                
                                // Downloads a license for this machine with the command-line
                                // credentials, resets the current license, loads the result and
                                // saves it. Any failure is logged and ends the installer with 1.
                                using (var streamFile = LicensingHandler.GetLicensePost(PrismSetupEnvironment.ServerUrl,WixUx.UserName,WixUx.Password,MachineID))
                                {                                    
                                    LicenseManagement.Instance.ResetLicense();
                                    if (!LicenseManagement.Instance.TrySetDecripted(streamFile, true))
                                    {
                                        throw new Exception("license failed to set");
                                    }
                                    LicenseManagement.Instance.Save();
                                }
                            }
                            catch (Exception ex)
                            {
                                WixUx.Model.Engine.Log(LogLevel.Verbose, ex.Message);
                                RootViewModel.ExitInstaller(1);
                            }
                        }
                        else if (!String.IsNullOrWhiteSpace(WixUx.Serial))
                        {
                            // Trying to get license using serial number.
                            try
                            {
                                // The serial path works the same way, but logs a fixed
                                // expired-license message on any failure.
                                using (var streamFile = LicensingHandler.GetLicenseWithSerial(PrismSetupEnvironment.ServerUrl, WixUx.Serial,MachineID))
                                {
                                    LicenseManagement.Instance.ResetLicense();
                                    if (!LicenseManagement.Instance.TrySetDecripted(streamFile, true))
                                    {
                                        throw new Exception("License failed to set");
                                    }
                                    LicenseManagement.Instance.Save();
                                }
                            }
                            catch (Exception)
                            {
                                WixUx.Model.Engine.Log(LogLevel.Error, "License for user expired");
                                RootViewModel.ExitInstaller(1);
                            }
                        }
                        else if (!String.IsNullOrWhiteSpace(WixUx.OfflineLicense))
                        {
                            // Getting license offline
                            try
                            {
                                // The offline license string is decrypted locally instead of
                                // downloaded. Unlike the two online paths, this one does not reset
                                // the current license first.
                                var decripted = Encripter.DecryptFirewalledFromWeb(WixUx.OfflineLicense);
                                if (!LicenseManagement.Instance.TrySetDecripted(decripted, true))
                                {
                                    throw new Exception("License failed to set");
                                }
                                LicenseManagement.Instance.Save();
                            }
                            catch (Exception)
                            {
                                WixUx.Model.Engine.Log(LogLevel.Error, "License for user expired");
                                RootViewModel.ExitInstaller(1);
                            }
                        }

                        // Whichever source was used, if any, a missing license ends a
                        // non-interactive install with 1.
                        if (!LicenseManagement.Instance.HasLicense)
                        {
                            WixUx.Model.Engine.Log(LogLevel.Error, "No valid license found");
                            RootViewModel.ExitInstaller(1);
                            return;
                        }
                        WixUx.Model.Engine.Log(LogLevel.Verbose, "License activated:" + WixUx.UserName);
                    }
                    // Sets the IIS variables before planning, because this path does not pass
                    // through StepIntoRunningProcesses.
                    setIIsVar();
                    WixUx.Model.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
                    Plan(WixUx.Model.Command.Action);
                    return;
                }

                // For an uninstall, the Uninstall state is chosen only when the command's relation
                // is not Upgrade; otherwise state stays Failed.
                if (LaunchAction.Uninstall == WixUx.Model.Command.Action)
                {
                    InitialState = "Uninst";
                    if (WixUx.Model.Command.Relation != RelationType.Upgrade || LaunchAction.Uninstall != WixUx.Model.Command.Action)
                    {
                        state = InstallationState.Uninstall;
                    }
                }
                else
                {
                    // Modify and Install pick the same states: DetectedNewer for an upgrade,
                    // DetectedPresent when installed, and DetectedAbsent otherwise. Only Modify
                    // also sets InitialState, and any other action maps to Failed.
                    if (LaunchAction.Modify == WixUx.Model.Command.Action)
                    {
                        if (Upgrade)
                        {
                            InitialState = "Upgrade";
                            state = InstallationState.DetectedNewer;
                        }
                        else if (Installed)
                        {
                            InitialState = "Repair";
                            state = InstallationState.DetectedPresent;
                        }
                        else
                        {
                            InitialState = "Inst";
                            state = InstallationState.DetectedAbsent;
                        }
                    }
                    else if (LaunchAction.Install == WixUx.Model.Command.Action)
                    {
                        if (Upgrade)
                        {
                            state = InstallationState.DetectedNewer;
                        }
                        else if (Installed)
                        {
                            state = InstallationState.DetectedPresent;
                        }
                        else
                        {
                            state = InstallationState.DetectedAbsent;
                        }
                    }
                    else
                    {
                        state = InstallationState.Failed;
                    }
                }

                // Kept for TryAgainCommand, which returns to this state.
                _detectedStep = state;
                if (state == InstallationState.Uninstall)
                {
                    var additionalTrackingEvents = new List<KeyValuePair<string, string>>() {
                            new KeyValuePair<string, string>("stptype", String.Format("\"{0}\"", InitialState) )
                    };
                    Model.InstallationReportModel.SendTrackAsync("info", "stp_lnch", "stp_lnch",
                        additionalTrackingEvents);
                    State = InstallationState.Uninstall;
                }else
                {
                    // Memory below 15.5 on an Install action only raises a warning that the user
                    // can dismiss; the checks below decide whether setup fails.
                    if(PrismSetupEnvironment.RamCounter < 15.5 && LaunchAction.Install == WixUx.Model.Command.Action)
                    {
                        WixUx.Model.Engine.Log(LogLevel.Verbose, String.Format("Warning: Low amount of RAM detected: {0}", PrismSetupEnvironment.RamCounter));
                        LowRAM = true;
                    }
                    // Blocking checks run in this order, and the first match sets ErrorMessage and
                    // State Failed: downgrade, 32-bit OS, at most one core, RamCounter at most 3,
                    // RamCounter under 7.5 on an Install that is not an upgrade, disabled upgrade,
                    // then missing privileges. Example: a RamCounter of 6 fails a new install but
                    // passes an upgrade.
                    if (Downgrade)
                    {
                        var output = BrandTools.Convert(Validation.error_DownGradeDetected, Brand.brand, InstalledVersion);
                        ErrorMessage = output;
                        State = InstallationState.Failed;
                        WixUx.Model.Engine.Log(LogLevel.Error, String.Format("downgrade :{0}", output));
                    }else if (!Environment.Is64BitOperatingSystem)
                    {
                        var output = BrandTools.Convert(Validation.error_32Vaildation, Brand.brand, InstalledVersion);
                        ErrorMessage = output;
                        State = InstallationState.Failed;
                    }else if(PrismSetupEnvironment.NumbersOfCores <= 1)
                    {
                        var output = BrandTools.Convert(Validation.error_configurationsNotSuportedCoreMessage, Brand.brand, InstalledVersion);
                        ErrorMessage = output;
                        var additionalTrackingEvents = new List<KeyValuePair<string, string>>() {
                            new KeyValuePair<string, string>("error", String.Format("\"insufficient number of cores: {0}\"", PrismSetupEnvironment.NumbersOfCores.ToString() ))
                        };
                        additionalTrackingEvents.AddRange(Prism.Setup.UX.Model.InstallationReportModel.CommonStpEndTrackingAtr(this));
                        Model.InstallationReportModel.SendTrackAsync("err", "stp_end", "stp_fail",
                            additionalTrackingEvents);
                        State = InstallationState.Failed;
                    }else if(PrismSetupEnvironment.RamCounter <= 3)
                    {
                        ErrorMessage = Validation.error_8Ram;
                        State = InstallationState.Failed;
                    }else if(PrismSetupEnvironment.RamCounter < 7.5 && LaunchAction.Install == WixUx.Model.Command.Action && !Upgrade)
                    {
                        ErrorMessage = Validation.error_8Ram;
                        State = InstallationState.Failed;
                    }else if(UpgradeDisabled)
                    {
                        var prm = new List<KeyValuePair<string, string>>() {
                            new KeyValuePair<string, string>("downgrade", "true" )
                        };
                        Model.InstallationReportModel.SendTrackAsync("warn", "stp_lnch", "stp_lnch", prm);
                        var output = BrandTools.Convert(Validation.error_upgradeDisableMessage, Brand.brand, InstalledVersion);
                        ErrorMessage = output;
                        State = InstallationState.Failed;
                        WixUx.Model.Engine.Log(LogLevel.Error, String.Format("downgrade :{0}", output));
                    }else if(!IsPrivileged)
                    {
                        var output = Validation.txt_notPrivilage;
                        ErrorMessage = output;
                        State = InstallationState.Failed;
                        WixUx.Model.Engine.Log(LogLevel.Error, String.Format("userNotPrivilageMessage :{0}", output));
                    }else if(BrandTools.IsRebranded)
                    {
                        // A rebranded build skips the welcome and license screens and goes
                        // straight to the detected state.
                        State = state;
                    }
                    else
                    {
                        // Normally the welcome screen comes first, and an auto-update run goes
                        // straight to the detected state. A reactivate-only run builds a
                        // LicenseViewModel through Helper.ThreadTools.Run, whose two follow-up
                        // callbacks both set State to Registration.
                        if (!IsReactivateOnly)
                        {
                            if (!WixUx.AutoUpdateCommandLine)
                            {
                                WelcomeScreenViewModel = new WelcomeScreenViewModel(this, state);
                                State = InstallationState.PreWelcomeScreen;
                            }
                            else
                            {
                                State = state;
                            }
                        }else
                        {
                            Helper.ThreadTools.Run(GetType().Name + ".DetectComplete", () =>
                            {
                                LicenseViewModel = new LicenseViewModel(this, InstallationState.Applied, false);
                            },
                            () => { State = InstallationState.Registration; }
                            , (ex) => { State = InstallationState.Registration; }
                            );
                            
                        }                        
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Any exception in this handler is logged and ends the installer with 1.
                WixUx.Model.Engine.Log(LogLevel.Error, ex.Message);
                RootViewModel.ExitInstaller(1);
            }
        }

        /// <summary>
        /// Adjusts each package's requested state, and later rules override earlier ones. Example:
        /// on an installed product with no upgrade, a package whose id contains fenbeno.ecs is
        /// first set to Repair, then to Absent when AdvancedViewModel reports the server
        /// unsupported. The final state is stored in _packageList.
        /// </summary>
        private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            // The package named by the engine variable MbaNetfxPackageId is requested as None.
            if (e.PackageId.Equals(WixUx.Model.Engine.StringVariables["MbaNetfxPackageId"], StringComparison.Ordinal))
            {
                e.State = RequestState.None;
            }

            if (e.PackageId.ToLower().Contains("fenbeno"))
            {
                // When the product is already installed, and this is not an upgrade, every
                // fenbeno package is forced to Repair.
                if (LaunchAction.Uninstall != WixUx.Model.Command.Action && Installed && !Upgrade)
                {
                    e.State = RequestState.Repair;
                }

                // An uninstall started by an upgrade keeps all fenbeno packages in place.
                if (LaunchAction.Uninstall == WixUx.Model.Command.Action && WixUx.Model.Command.Relation == RelationType.Upgrade)
                {
                    e.State = RequestState.None;
                }

                if (WixUx.Model.Command.Relation != RelationType.Upgrade)
                {
                    // Outside an upgrade relation, packages that AdvancedViewModel marks
                    // unsupported are set Absent: the server package is checked first, then the
                    // web package.
                    if (!AdvancedViewModel.IsServerSupported && e.PackageId.ToLower().Contains("fenbeno.ecs"))
                    {
                        e.State = RequestState.Absent;
                    }else if(!AdvancedViewModel.IsWebSupported && e.PackageId.ToLower().Contains("fenbeno.web"))
                    {
                        e.State = RequestState.Absent;
                    }
                }
            }

            // Outside uninstall, a URL rewrite package that the plan would keep Present is set to
            // Repair instead.
            if (e.PackageId.ToLower().Contains("urlrewrite"))
            {
                if (LaunchAction.Uninstall != WixUx.Model.Command.Action && e.State == RequestState.Present)
                {
                    WixUx.Model.Engine.Log(LogLevel.Verbose, string.Format("IIS Module {0} is installed, forcing its repair to ensure correct functioning.", e.PackageId));
                    e.State = RequestState.Repair;
                }
            }
            _packageList[e.PackageId] = e.State;
        }

        /// <summary>
        /// Builds the progress tracking list from the detect and plan results, then applies with
        /// the captured window handle if planning succeeded. An uninstall also switches the screen
        /// to Uninstalling; an install keeps its state until progress events arrive. A failed plan
        /// shows the general failure message and sets Failed.
        /// </summary>
        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            PreperInstallationProgress();
            if (e.Status.Succeeded())
            {
                if (LaunchAction.Uninstall == WixUx.Model.Command.Action)
                {
                    WixUx.Model.Engine.Apply(_hwnd);
                    State = InstallationState.Uninstalling;
                }
                else
                {
                    WixUx.Model.Engine.Apply(_hwnd);
                }
            }
            else
            {
                Message = Failed.txt_genral_failuer;
                IsInstalationError = true;
                State = InstallationState.Failed;
            }
        }

        /// <summary>
        /// Tracks only packages that change: those detected Absent and requested Present, or
        /// detected Present and requested Repair. A package detected Present and requested None,
        /// for example, is not tracked. An uninstall tracks nothing, so its progress comes from the
        /// overall percentage.
        /// </summary>
        private void PreperInstallationProgress()
        {
            if (LaunchAction.Uninstall != WixUx.Model.Command.Action)
            {
                foreach (var packageState in _packageListPre)
                {
                    if (!_packageList.ContainsKey(packageState.Key)) continue;
                    var state = _packageList[packageState.Key];
                    if ((packageState.Value != PackageState.Absent || state != RequestState.Present)
                        && (packageState.Value != PackageState.Present || state != RequestState.Repair)) continue;
                    _packageInstaled[packageState.Key] = 0;
                }
            }
        }

        /// <summary>
        /// Both paths set the IIS variables. An uninstall first tries to kill every running process
        /// that PrismProcesses reports; other runs reset the per-package download retry counts.
        /// </summary>
        private void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            if (LaunchAction.Uninstall == WixUx.Model.Command.Action)
            {
                setIIsVar();
                new PrismProcesses(false).Where(p => p.IsRunning).ToList().ForEach(p => p.TryKillProcess());
            }
            else
            {
                setIIsVar();
                _downloadRetries.Clear();
            }
        }

        /// <summary>
        /// Always chooses full IIS: it sets SetiisVar to 1 and the Express and manual variables to
        /// 0, and selects IIsFeature over IIsExpressFeature in the tree. An exception, for example
        /// when no tree is loaded, is logged.
        /// </summary>
        private void setIIsVar()
        {
            try
            {
                //Set IIS install vars
                WixUx.Model.Engine.StringVariables["SetiisExpress"] = "0";
                WixUx.Model.Engine.StringVariables["SetiisVar"] = "1";
                WixUx.Model.Engine.StringVariables["SetiisManual"] = "0";
                FeatureTreeInstallation.SetFeatureSelected("IIsFeature", true);
                FeatureTreeInstallation.SetFeatureSelected("IIsExpressFeature", false);
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Error, e.Message);
            }
        }

        #region Copy features file

        /// <summary>
        /// On a 64-bit OS this returns the ProgramW6432 environment variable; otherwise it returns
        /// the ProgramFiles special folder.
        /// </summary>
        public static string ProgramFilesx86()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return Environment.GetEnvironmentVariable("ProgramW6432");
            }
            else
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
        }

        /// <summary>
        /// Copies files, overwriting existing ones, and when recursive is true repeats for each
        /// subfolder. At any depth, a subfolder is skipped when its lower-cased name equals
        /// ExcludeDir exactly, so ExcludeDir only matches when given in lower case.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target, string ExcludeDir, bool recursive = true)
        {
            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            if (recursive)
            {
                foreach (DirectoryInfo sourceSubDir in source.GetDirectories())
                {
                    if (sourceSubDir.Name.ToLower() != ExcludeDir)
                    {
                        DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(sourceSubDir.Name);
                        CopyAll(sourceSubDir, nextTargetSubDir, ExcludeDir, true);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Runs under lock(this), as do the other progress and error handlers. A Result equal to
        /// 32000 flags a connectivity error. Download progress fills the first 20 percent of the
        /// bar: an OverallPercentage of 47 gives ceiling(0.2 × 47) = 10. Returning Cancel when
        /// Canceled is set asks the engine to stop.
        /// </summary>
        private void ApplyCacheProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            lock (this)
            {
                if ((int)e.Result == 32000)
                {
                    IsConnectvityError = true;
                }
                DownloadedProgress = e.Progress;
                TotalDownloadedProgress = e.Total;
                ApplyProgress(e.PackageOrContainerId, (int)Math.Ceiling(0.2 * IntoBounds(0, 100, (Math.Max(_cacheProgress, e.OverallPercentage)))), StepIndications.Downloading);
                e.Result = Canceled ? Result.Cancel : Result.Ok;
            }
        }

        /// <summary>
        /// The overall percentage drives the bar only during uninstall; installs use the
        /// per-package handlers.
        /// </summary>
        private void ApplyProgress(object sender, ProgressEventArgs e)
        {
            lock (this)
            {
                if (LaunchAction.Uninstall == WixUx.Model.Command.Action)
                {
                    Progress = e.OverallPercentage;
                }
            }
        }

        /// <summary>
        /// Execution fills the bar from 20 upward: 0 percent gives 20, 50 gives 20 + ceiling(37.5)
        /// = 58, and 100 gives 95. ApplyComplete sets the final 100.
        /// </summary>
        private void ApplyExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (this)
            {
                ApplyProgress(e.PackageId, 20 + (int)Math.Ceiling(0.75 * (e.OverallPercentage)), StepIndications.Installing);
            }
        }

        /// <summary>
        /// The error text is kept only in full display outside uninstall, or in passive display.
        /// Some error codes with matching message text are replaced by localized messages; 1920
        /// with W3SVC also sets IsIISError, and 25001 adds a support link. A warning tracking event
        /// with the raw message is sent in every case.
        /// </summary>
        private void ExecuteError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            lock (this)
            {
                if ((LaunchAction.Uninstall != WixUx.Model.Command.Action && WixUx.Model.Command.Display == Display.Full)
                    || WixUx.Model.Command.Display == Display.Passive)
                {
                    ErrorMessage = e.ErrorMessage;
                    IsInstalationError = true;
                    if(e.ErrorCode == 1303 && ErrorMessage.ToLower().Contains("insufficient privileges"))
                    {
                        ErrorMessage = Localized.Installing.txt_InsufficientPrivilegesInstallationError;
                    }else if((e.ErrorCode == 1921 || e.ErrorCode == 1920) && (ErrorMessage.Contains("Verify that you have sufficient privileges to start system services") || ErrorMessage.Contains("Verify that you have sufficient privileges to stop system services")))
                    {
                        ErrorMessage = Localized.Installing.txt_LockedServiceError;
                    }else if(e.ErrorCode == 1920 && ErrorMessage.Contains("W3SVC"))
                    {
                        ErrorMessage = Localized.Installing.txt_IISInstallationError;
                        IsIISError = true;
                    }
                    else if (e.ErrorCode == 1603)
                    {
                        ErrorMessage = string.Format(Failed.txt_install_error, Localized.Brand.brand_company);
                        WixUx.Model.Engine.Log(LogLevel.Error, ErrorMessage);
                    }
                    else if (e.ErrorCode == 25001)
                    {
                        //25001 - DISM package install/uninstall For more details on this error.
                        SupportArticleURL = Failed.lnk_dism_url;
                        WixUx.Model.Engine.Log(LogLevel.Error, String.Format("SupportArticleURL: {0}", SupportArticleURL));
                    }
                    WixUx.Model.Engine.Log(LogLevel.Error, String.Format("Error PackageID: {0}, ErrorCode: {1}, ErrorType: {2}, ErrorMessage: {3}", e.PackageId, e.ErrorCode, e.ErrorType, e.ErrorMessage));
                }

                var additionalTrackingEvents = new List<KeyValuePair<string, string>>() { 
                                new KeyValuePair<string, string>("error", Newtonsoft.Json.JsonConvert.ToString(e.ErrorMessage) )
                            };
                additionalTrackingEvents.AddRange(Prism.Setup.UX.Model.InstallationReportModel.CommonStpEndTrackingAtr(this));
                Model.InstallationReportModel.SendTrackAsync("warn", "stp_warning", "Inst",
                    additionalTrackingEvents);
            }

        }

        /// <summary>
        /// Once the user has canceled, it returns Cancel for each MSI message, which asks the
        /// engine to stop.
        /// </summary>
        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            lock (this)
            {
                e.Result = Canceled ? Result.Cancel : Result.Ok;
            }
        }

        /// <summary>
        /// Counts calls per package or container id. The first three calls return Download when a
        /// download source is known, and the fourth returns Ok. Example: counts read as 0, 1 and 2
        /// allow a download, a count of 3 does not. For a new id, TryGetValue leaves retries at 0.
        /// </summary>
        private void ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            var retries = 0;
            _downloadRetries.TryGetValue(e.PackageOrContainerId, out retries);
            _downloadRetries[e.PackageOrContainerId] = retries + 1;
            e.Result = retries < 3 && !String.IsNullOrEmpty(e.DownloadSource) ? Result.Download : Result.Ok;
        }

        /// <summary>
        /// Runs when the engine finishes applying. Both paths flush the IIS properties and stop
        /// process polling, and at the end a restart reported by the engine sets RebootRequired.
        /// </summary>
        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            IISFunctions.flushProps();
            EndListeningToRunningProcesses();
            if (LaunchAction.Uninstall == WixUx.Model.Command.Action)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "Applying uninstallation complete");
                // Data removal happens whether or not the uninstall succeeded.
                if (IsRemovingUserData)
                {
                    RemoveAllDataOnFlagChecked();
                }
                State = InstallationState.Uninstaled;
                Model.InstallationReportModel.SendTrackAsync("info", string.Empty, "stp_uninstall", null);
                // Non-interactive uninstalls exit here, with 1 when the uninstall failed.
                if (WixUx.Model.Command.Display != Display.Full)
                {
                    RootViewModel.ExitInstaller(e.Status.Succeeded() ? 0 : 1);
                }
                // A successful uninstall deletes the stored version and exits with 0. A failed one
                // fills in a default error message if none was recorded and shows Failed.
                if (e.Status.Succeeded())
                {
                    Model.FenbenoVersion.DelVersion();
                    RootViewModel.ExitInstaller(0);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(ErrorMessage))
                    {
                        ErrorMessage = string.Format(Failed.txt_install_error, Localized.Brand.brand_company);
                        WixUx.Model.Engine.Log(LogLevel.Error, ErrorMessage);
                    }
                    Message = Failed.txt_genral_failuer;
                    IsInstalationError = true;
                    State = InstallationState.Failed;
                }
            }
            else
            {
                // On success, the feature selection is saved for the next run. On failure, a
                // connectivity error takes precedence over the generic message, but only when
                // ExecuteError has not already recorded a message.
                if (e.Status.Succeeded())
                {
                    WixUx.Model.Engine.Log(LogLevel.Verbose, "Save Pass;");
                    Serialize();
                    WixUx.Model.Engine.Log(LogLevel.Verbose, "Serialize Pass;");
                }
                else if (IsConnectvityError && string.IsNullOrWhiteSpace(ErrorMessage))
                {
                    ErrorMessage = Installing.txt_connectionError;
                    WixUx.Model.Engine.Log(LogLevel.Error, ErrorMessage);
                }
                else if (string.IsNullOrWhiteSpace(ErrorMessage))
                {
                    ErrorMessage = string.Format(Failed.txt_install_error, Localized.Brand.brand_company);
                    WixUx.Model.Engine.Log(LogLevel.Error, ErrorMessage);
                }

                // _marketoTracSend is set before the task starts, so a second ApplyComplete cannot
                // trigger the activity again.
                if (!string.IsNullOrWhiteSpace(LicenseManagement.Instance.Email) && !_marketoTracSend)
                {
                    _marketoTracSend = true;
                    Task.Factory.StartNew(() => MarketoSyncer.TriggerActivity(LicenseManagement.Instance.Email, InstallationMarketoID, false));
                }

                // The bar is forced to 100 on success and on failure.
                Progress = 100;
                if (e.Status.Succeeded())
                {
                    Model.FenbenoVersion.SetVersion();
                    Model.InstallationReportModel.SendTrackAsync("info", "stp_end", "stp_success",
                        Model.InstallationReportModel.CommonStpEndTrackingAtr(this));
                }

                // Optional pause from the SleepMinutes argument, clamped: values above 10 become
                // 10, and zero, negative or unparsable values become 0.5. So 25 sleeps 10 minutes
                // and abc sleeps 0.5. The log shows the raw argument, not the clamped value, and
                // the sleep blocks the thread running this handler.
                if (!string.IsNullOrWhiteSpace(WixUx.SleepMinutes))
                {
                    double sleepMinutes;
                    double.TryParse(WixUx.SleepMinutes, out sleepMinutes);
                    if (sleepMinutes > 10)
                    {
                        sleepMinutes = 10;
                    }
                    else if (sleepMinutes <= 0)
                    {
                        sleepMinutes = 0.5;
                    }
                    WixUx.Model.Engine.Log(LogLevel.Verbose, string.Format("Sleep parameter enabled, sleeping for {0} minutes", WixUx.SleepMinutes));
                    Thread.Sleep(TimeSpan.FromMinutes(sleepMinutes));
                }

                // After a success, another 3-second pause comes before the post-install checks
                // start.
                if (e.Status.Succeeded())
                {
                    Thread.Sleep(3000);
                }
                State = e.Status.Succeeded() ? InstallationState.Checking : InstallationState.Failed;
            }

            if (e.Restart == ApplyRestart.RestartInitiated || e.Restart == ApplyRestart.RestartRequired)
            {
                RebootRequired = true;
                WixUx.Model.Engine.Log(LogLevel.Verbose, "Warning: System reboot required to complete installation.");
            }
        }

        /// <summary>
        /// Deletes the whole company folder under CommonApplicationData, the saved feature file
        /// included. Any error is logged at verbose level and ignored.
        /// </summary>
        private void RemoveAllDataOnFlagChecked()
        {
            try
            {
                Directory.Delete(_commonApplicationDataSisene, true);
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, e.Message);
            }
        }

        /// <summary>
        /// Records the click; entering AdvanceInstallation then builds a new AdvancedViewModel that
        /// can return to the current state.
        /// </summary>
        public void StepIntoAdvancedCommandExecute(object parameter)
        {
            IsAdvanceClicked = true;
            State = InstallationState.AdvanceInstallation;
        }
        
        public RelayCommand StepIntoAdvancedCommand
        {
            get
            {
                if (_stepIntoAdvancedCommand == null)
                {
                    // Disabled while already in AdvanceInstallation and during upgrades.
                    _stepIntoAdvancedCommand = new RelayCommand(StepIntoAdvancedCommandExecute, p => State != InstallationState.AdvanceInstallation && (!Upgrade));
                }
                return _stepIntoAdvancedCommand;
            }
        }

        public RelayCommand StepIntoProceedCommand
        {
            get
            {
                if (_stepIntoProceedCommand == null)
                {
                    // Moves to ProceedInstallation, and is disabled once there.
                    _stepIntoProceedCommand = new RelayCommand(p => State = InstallationState.ProceedInstallation,
                        p => State != InstallationState.ProceedInstallation);
                }
                return _stepIntoProceedCommand;
            }
        }

        /// <summary>
        /// Expects a string URL. Opening the terms or support link also sets IsEluaClicked or
        /// IsSupportClicked, and the URL is opened through the shell. A non-string parameter or a
        /// failed launch is silently ignored.
        /// </summary>
        public RelayCommand NavigateToUrlCommand
        {
            get
            {
                if (_navigateToUrlCommand == null)
                {
                    _navigateToUrlCommand = new RelayCommand(p =>
                    {
                        try
                        {
                            var url = (string)p;
                            if (url.Equals(Localized.WelcomeScreen.url_terms))
                            {
                                IsEluaClicked = true;
                            }
                            if (url.Equals(Localized.WelcomeScreen.url_support))
                            {
                                IsSupportClicked = true;
                            }
                            System.Diagnostics.Process.Start(url);
                        }
                        catch
                        {

                        }
                    });
                }
                return _navigateToUrlCommand;
            }
        }
    }
}

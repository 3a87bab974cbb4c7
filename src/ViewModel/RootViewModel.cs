/*
 * The view model behind a WiX bootstrapper setup window. It lazily creates an
 * InstallationViewModel, forwards that model's State changes, and exposes the close, cancel,
 * proceed and refresh commands. Closing after a successful apply may start the server console,
 * then either schedules a restart or opens a localhost page, falling back to an executable. It
 * then copies the bundle logs into a CommonApplicationData folder and quits the engine. Cancel
 * saves the current state in _previousStep so Proceed can return to it. Static helpers check the
 * Windows Installer mutex and registry values that signal a pending reboot.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Prism.Setup.UX.Helper;
using Prism.Setup.UX.Model;
using Prism.Setup.UX.Process;
using Prism.Setup.UX.Resources;
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.View;
using Prism.Setup.UX.ViewModel.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Input;

namespace Prism.Setup.UX.ViewModel
{
    /// <summary>
    /// Root of the setup UI's view models; it hands itself to the InstallationViewModel it owns so
    /// that model can reach back to it.
    /// </summary>
    public class RootViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Backing field for InstallationViewModel; it stays null until the getter first runs.
        /// </summary>
        private InstallationViewModel _installationViewModel;

        /// <summary>
        /// Folder the bundle logs are copied into: CommonApplicationData\Fenbeno\Deployment.
        /// CopyLogFiles creates it on demand.
        /// </summary>
        public static string FenbenoDeploymentDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fenbeno", "Deployment");
        private ICommand _closeCommand;
        private ICommand _cancelCommand;
        private ICommand _proceedCommand;
        private ICommand _refreshCommand;

        /// <summary>
        /// The state that Cancel saves and Proceed restores. It starts as ProceedInstallation, so
        /// Proceed used before any Cancel moves to that state.
        /// </summary>
        private InstallationState _previousStep = InstallationState.ProceedInstallation;

        public InstallationState PreviousInstallationState = InstallationState.DetectedAbsent;

        public RootViewModel()
        {
        }

        public InstallationViewModel InstallationViewModel
        {
            get
            {
                // Created and subscribed on first access only, so repeated reads never attach
                // State forwarding twice.
                if (_installationViewModel == null)
                {
                    _installationViewModel = new InstallationViewModel(this);
                    _installationViewModel.PropertyChanged += InstallationViewModel_PropertyChanged;
                }
                return _installationViewModel;
            }
            private set
            {
                // The old instance is kept so its handler can be detached, but only when
                // UpdateOnChangeAndRaise reports a change; an unchanged value keeps its
                // subscription.
                var previous = _installationViewModel;
                if (UpdateOnChangeAndRaise(ref _installationViewModel, value, nameof(InstallationViewModel)))
                {
                    if (previous != null)
                    {
                        previous.PropertyChanged -= this.InstallationViewModel_PropertyChanged;
                    }

                    if (_installationViewModel != null)
                    {
                        // The incoming model is pointed back at this root before its events are
                        // forwarded.
                        _installationViewModel.UpdateRoot(this);
                        _installationViewModel.PropertyChanged += this.InstallationViewModel_PropertyChanged;
                    }
                }
            }
        }

        public string Title
        {
            get
            {
                // Brand name followed by the bundle version; for example brand "X" and version
                // 2.1.0 give "X v2.1.0".
                return string.Format(Brand.brand + " v{0}", WixUx.Model.Version.ToString());
            }
        }

        public const string UrlLocalFormat = @"http://localhost:{0}";

        private static string ProgramFilesx86()
        {
            // A 64-bit process, or a 32-bit one running under WOW64 (PROCESSOR_ARCHITEW6432 set),
            // gets the native ProgramW6432 folder; a 32-bit process on 32-bit Windows gets
            // ProgramFiles.
            if (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
            {
                return Environment.GetEnvironmentVariable("ProgramW6432");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        public void Refresh()
        {
            InstallationViewModel.Refresh();
        }

        private bool TryStartElastiCubeManager()
        {
            try
            {
                // The path is built as <program files>\<company>\<product>\<exe>. A missing file
                // or any start failure returns false, which CloseCommand_Execute treats as nothing
                // launched.
                string appPath = System.IO.Path.Combine(ProgramFilesx86(), Brand.brand_company, Brand.brand_product, Brand.Brand_ElasticCubeManagerFileName);
                if (System.IO.File.Exists(appPath))
                {
                    System.Diagnostics.Process.Start(appPath);
                    return true;
                }
            }
            catch
            {
                //ignore all
            }

            return false;
        }

        private bool TryLaunchUrl()
        {
            try
            {
                int port;
                // Without a port stored in the registry there is no local server to open, so the
                // caller falls back to starting an executable.
                if (!RegistryHelper.TryGetPort(out port)) return false;
                string url = string.Format(UrlLocalFormat, port.ToString(CultureInfo.InvariantCulture));
                string loginUrl = string.Format(@"{0}/app/main#/home", url);
                WixUx.Model.Engine.Log(LogLevel.Verbose, "Launching login url: " + loginUrl);
                WixUx.LaunchUrl(loginUrl);
                return true;
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "TryLaunchUrl: " + e.Message);
            }

            return false;
        }

        private bool TryStartServerConsole()
        {
            try
            {
                // A console process that is already running counts as success, so a second
                // instance is never started.
                var serverConsoleProcess = new PrismProcess(Resources.Localized.Process.process_name_console, Resources.Localized.Process.process_name_console, false);
                if (serverConsoleProcess.IsRunning) return true;

                string appPath = System.IO.Path.Combine(ProgramFilesx86(), Brand.brand_company, Brand.brand_product, Brand.Brand_ServerConsoleFileName);
                if (System.IO.File.Exists(appPath))
                {
                    // Started with /nowindow /nosplash arguments; the return value only says the
                    // start call did not throw.
                    System.Diagnostics.Process.Start(appPath, "/nowindow /nosplash");
                    return true;
                }
            }
            catch
            {
                //ignore all
            }

            return false;
        }

        private bool TryStartBIStudio()
        {
            try
            {
                string appPath = System.IO.Path.Combine(ProgramFilesx86(), Brand.brand_company, Brand.brand_product, Brand.Brand_BIStudioFileName);
                if (System.IO.File.Exists(appPath))
                {
                    System.Diagnostics.Process.Start(appPath);
                    return true;
                }
            }
            catch
            {
                //ignore all
            }

            return false;
        }

        public static void CopyLogFiles(int waitSeconds = 5)
        {
            WixUx.Model.Engine.Log(LogLevel.Verbose, "Copy Logs: start");
            // When the bundle variable remove_prism_data is "1", no logs are copied.
            if (WixUx.Model.Engine.StringVariables["remove_prism_data"] == "1")
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "Skipping Copy Logs because Clean User Data selected");
            }
            else
            {
                if (!System.IO.Directory.Exists(FenbenoDeploymentDir)) System.IO.Directory.CreateDirectory(FenbenoDeploymentDir);
                string srcLog = WixUx.Model.Engine.StringVariables["WixBundleLog"];
                // Paths are compared in full form and case-insensitively. If the bundle already
                // logs into the deployment folder, copying would only copy files onto themselves.
                if (System.IO.Path.GetFullPath(FenbenoDeploymentDir).Equals(System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(srcLog)), StringComparison.InvariantCultureIgnoreCase))
                {
                    WixUx.Model.Engine.Log(LogLevel.Verbose, "Copy Logs: logs are already in target folder");
                }
                else
                {
                    // Blocks for waitSeconds * 1000 ms before listing files; 5 gives 5000 ms, and
                    // 0 skips the wait.
                    System.Threading.Thread.Sleep(waitSeconds * 1000);

                    //Bundle log file *.log, *.log.html, *.log.index.txt, *.log.index.csv
                    string[] logs = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(srcLog), string.Format("{0}*", System.IO.Path.GetFileNameWithoutExtension(srcLog)));
                    // The search pattern is the log name without extension plus "*". For
                    // bundle.log that is bundle*, which also picks up bundle.log.html and the
                    // index files.
                    foreach (var log in logs)
                    {
                        if (System.IO.File.Exists(log))
                        {
                            try
                            {
                                string fname = System.IO.Path.Combine(FenbenoDeploymentDir, System.IO.Path.GetFileName(log));
                                // A file is copied, overwriting, only if the target is missing or
                                // its UTC last-write time differs, so unchanged logs are not
                                // copied again.
                                if (!System.IO.File.Exists(fname) || System.IO.File.GetLastWriteTimeUtc(fname) != System.IO.File.GetLastWriteTimeUtc(log))
                                {
                                    System.IO.File.Copy(log, fname, true);
                                }
                            }
                            catch (Exception e)
                            {
                                // A failed copy is logged only for the main bundle log; failures
                                // on the related files pass silently.
                                if (System.IO.Path.GetFullPath(log).Equals(System.IO.Path.GetFullPath(srcLog), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    WixUx.Model.Engine.Log(LogLevel.Verbose, string.Format("Copy Logs: exception while copying log file '{0}': {1}", log, e.Message));
                                }
                            }
                        }
                    }
                }
                WixUx.Model.Engine.Log(LogLevel.Verbose, "Copy Logs: done");
            }

        }
        public static void ExitInstaller(int exitCode)
        {
            // A full-UI uninstall copies logs with no wait; every other display mode or action
            // waits 5 seconds first. Quit runs after the copy either way.
            if( (Display.Full != WixUx.Model.Command.Display) || (LaunchAction.Uninstall != WixUx.Model.Command.Action) )
            {
                CopyLogFiles(5);
            }
            else
            {
                CopyLogFiles(0);
            }
            WixUx.Model.Engine.Quit(exitCode);
        }

        public static bool IsMsiExecAvailable(int waitTime = 15)
        {
            bool available = false;
            Mutex m = null;

            try
            {
                // Windows Installer holds this global mutex while an installation runs, so taking
                // it means no other install is in progress.
                // Modify is the right that ReleaseMutex needs.
                m = Mutex.OpenExisting(@"Global\_MSIExecute", MutexRights.Synchronize | MutexRights.Modify);
                // Waits up to waitTime seconds, 15 by default. Acquiring the mutex means no other
                // install holds it; a timeout returns false.
                available = m.WaitOne(TimeSpan.FromSeconds(waitTime), false);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // If the mutex does not exist, no Windows Installer session is running, so the
                // installer counts as available.
                available = true;
            }
            catch (ObjectDisposedException)
            {
                available = true;
            }
            finally
            {
                // The mutex is released only when it was actually acquired, since releasing one
                // this thread does not own would throw; the handle is disposed in every case.
                if (m != null && available) m.ReleaseMutex();
                if (m != null) m.Dispose();
            }

            return available;
        }

        public static bool SystemRebootPending()
        {
            // Each entry pairs an HKLM subkey with a value name, read through the 64-bit registry
            // view. Any non-empty value other than "0" counts as a pending reboot or a running
            // setup.
            var rebootKeys = new Dictionary<string, string>
            {
                { @"SOFTWARE\Microsoft\Updates", "UpdateExeVolatile" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Updates", "UpdateExeVolatile" },
                { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer", "InProgress" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Installer", "InProgress" },
                { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing", "RebootPending" },
                { @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", "RebootRequired" },
                { @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired", "RebootRequiredSince" },
                { @"SYSTEM\Setup", "SystemSetupInProgress" }
            };

            foreach (var key in rebootKeys)
            {
                var val = TryReadRegValue(key.Key, key.Value);
                // A missing key or value reads as an empty string and is skipped. The first hit is
                // logged and ends the scan with true.
                if (string.IsNullOrWhiteSpace(val) || val == "0") continue;
                WixUx.Model.Engine.Log(LogLevel.Verbose, string.Format("PeningRebootCheck: '{0}':'{1}'", key.Key, key.Value));
                return true;
            }

            return false;
        }

        public static string TryReadRegValue(string key, string valueName)
        {
            string retVal = string.Empty;
            try
            {
                // The 64-bit view is opened regardless of process bitness. A missing subkey leaves
                // regkey null, and the result stays empty.
                using (var localKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                using (var regkey = localKey.OpenSubKey(key))
                {
                    // A missing value makes GetValue return null, so ToString throws; the catch
                    // below then leaves the result as the empty string.
                    if (regkey != null) retVal = regkey.GetValue(valueName).ToString();
                }
            }
            catch (Exception)
            {
                //ignore
            }

            return retVal;
        }

        private void ScheduleSystemRestart(int restartInSeconds = 10)
        {
            try
            {
                // Runs shutdown.exe with no window. The arguments force applications closed and
                // restart after the delay, so 15 gives "-f -r -t 15". A start failure is only
                // logged.
                var startInfo = new ProcessStartInfo("shutdown.exe");
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = false;
                startInfo.RedirectStandardOutput = false;
                startInfo.RedirectStandardError = false;
                startInfo.CreateNoWindow = true;
                startInfo.Arguments = String.Format("-f -r -t {0}", restartInSeconds);
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "ERROR: Could not initiate System Restart, please restart manually.");
                WixUx.Model.Engine.Log(LogLevel.Verbose, string.Format("Exception occurred: {0}", ex.Message));
            }

        }

        private void InstallationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes are re-raised on the root; nameof yields "State", so bindings
            // listening on the root also refresh.
            if (e.PropertyName == nameof(Prism.Setup.UX.ViewModel.InstallationViewModel.State))
            {
                OnPropertyChanged(nameof(RootViewModel.InstallationViewModel.State));
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    // Created once and reused on every later read.
                    _closeCommand = new RelayCommand(CloseCommand_Execute);
                }
                return _closeCommand;
            }
        }

        public void CloseCommand_Execute(object parameter)
        {
            // A connectivity failure sends a failure tracking event with download progress before
            // the exit logic runs.
            if (InstallationViewModel.IsConnectvityError)
            {
                List<KeyValuePair<string, string>> atr = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string,string>("error",  $"\"{Installing.txt_downloadFailed}\"" ),
                    new KeyValuePair<string,string>("downloadPrecentage",  $"\"{InstallationViewModel.DownloadedProgress} - {InstallationViewModel.TotalDownloadedProgress}\"" )
                };
                atr.AddRange(InstallationReportModel.CommonStpEndTrackingAtr(InstallationViewModel));

                InstallationReportModel.SendTrackAsync("err", "stp_end", "stp_fail", atr);
            }
            WixUx.Model.Engine.Log(LogLevel.Verbose, "Start Exit");
            bool startapp = false;
            // The parameter is read as text and parsed as a bool. Null, or anything other than
            // "true"/"false" in any case, means the app is not started; "True" starts it.
            if (parameter == null)
            {
                parameter = string.Empty;
            }

            if (!bool.TryParse(parameter.ToString(), out startapp))
            {
                startapp = false;
            }

            // The server console is started after every successful apply, whatever the parameter
            // says.
            if (InstallationViewModel.State == InstallationState.Applied)
            {
                TryStartServerConsole();
            }

            // A required reboot takes priority: with the same conditions otherwise met, a restart
            // in 15 seconds is scheduled instead of opening the browser.
            if (InstallationViewModel.RebootRequired && startapp && InstallationViewModel.State == InstallationState.Applied && InstallationViewModel.RunPrism)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, "Initiating System Restart");
                ScheduleSystemRestart(15);
            }
            else if (startapp && InstallationViewModel.State == InstallationState.Applied && InstallationViewModel.RunPrism)
            {
                // The localhost page is tried first; the executable is started only if no port is
                // found or the launch throws.
                if (!TryLaunchUrl()) //launch localhost
                {
                    TryStartElastiCubeManager();
                }
            }

            WixUx.Model.Engine.Log(LogLevel.Verbose, "Exit quit");
            // The installer always quits with exit code 0 here, after the log copy.
            ExitInstaller(0);
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    // Sends a cancel tracking event that records the state the user left from,
                    // then moves to the Cancel state.
                    _cancelCommand = new RelayCommand((object param) =>
                    {
                        List<KeyValuePair<string, string>> atr = new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string,string>("lastview",  $"\"{InstallationViewModel.State.ToString()}\"" )
                        };

                        InstallationReportModel.SendTrackAsync("info", "stp_cancel", "stp_cancel", atr);
                        // Cancelling after a successful apply runs the close logic, which reaches
                        // ExitInstaller and the engine's Quit.
                        if (InstallationViewModel.State == InstallationState.Applied)
                        {
                            //Close this window of installer
                            CloseCommand.Execute(null);
                        }
                        // The current state is saved before switching so ProceedCommand can return
                        // to it.
                        _previousStep = InstallationViewModel.State;
                        InstallationViewModel.State = InstallationState.Cancel;
                    }, (object p) =>
                    {
                        // Cancel is disabled while the license view shows its alert prompt;
                        // without a license view it is always allowed.
                        if (InstallationViewModel != null && InstallationViewModel.LicenseViewModel != null)
                        {
                            return !InstallationViewModel.LicenseViewModel.IsAlertPrompt; //can't cancel is accepting license is prompted for alert
                        }

                        return true;
                    });
                }
                return _cancelCommand;
            }
        }

        public ICommand ProceedCommand
        {
            get
            {
                // A new command is built on every read. The lambda reads _previousStep when it
                // runs, so it restores whatever state the last Cancel saved.
                _proceedCommand = new RelayCommand((object param) => InstallationViewModel.State = _previousStep);
                return _proceedCommand;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                if(_refreshCommand == null)
                {
                    // CanExecute always returns false, so controls bound to this command stay
                    // disabled and Refresh is not reached through it.
                    _refreshCommand = new RelayCommand((object param) => Refresh(), (object param) => false);
                }

                return _refreshCommand;
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Prism.Setup.UX.Resources;
using Prism.Setup.UX.ViewModel;
using System.Reflection;
using System.Windows.Media;
using Prism.Setup.UX.Branding;
using Prism.Setup.UX.Converter;
using System.Threading;
using System.Security.Principal;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Management;
using Newtonsoft.Json;
using System.ServiceProcess;
using Localized = Prism.Setup.UX.Resources.Localized;

[assembly: BootstrapperApplication(typeof(Prism.Setup.UX.WixUx))]

namespace Prism.Setup.UX
{
    /// <summary>
    /// The standard setup Prism for a WiX Burn-powered managed bootstrapper application.
    /// </summary>
    public class WixUx : BootstrapperApplication
    {
        /// <summary>
        /// The mutex name.
        /// </summary>
        private const string MutexName = @"Global\PrismSetup";

        /// <summary>
        /// Process name of updater process. This process should be terminated (if running) as soon as possible.
        /// </summary>
        public const string PrismUpdaterProcess = "PrismUpdater";

        /// <summary>
        /// The mutex wait timeout in milliseconds.
        /// </summary>
        private const int MutexWait = 500;

        /// <summary>
        ///     The SendMessage function sends the specified message to a window or windows.
        ///     The function calls the window procedure for the specified window
        ///     and does not return until the window procedure has processed the message.
        /// </summary>
        /// <param name="hWnd">
        ///		Handle to the destination window.
        /// </param>
        /// <param name="msg">
        ///		Specifies the message to be sent.
        /// </param>
        /// <param name="wParam">
        ///		Specifies additional message-specific information.
        /// </param>
        /// <param name="lParam">
        ///		Specifies additional message-specific information.
        /// </param>
        /// <returns>
        ///		The return value specifies the result of the message processing; 
        ///		it depends on the message sent.
        /// </returns>
        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, 			/* handle to destination window */
                             int msg, 								/* message */
                             int wParam, 							/* first message parameter */
                             int lParam);							/* second message parameter */

        /// <summary>
        /// This function puts the thread that created the specified window into the foreground and activates the window. Keyboard input is directed to the window, and various visual cues are changed for the user. The system assigns a slightly higher priority to the thread that created the foreground window than it does to other threads.
        /// If the window was brought to the foreground, the return value is nonzero.
        /// If the window was not brought to the foreground, the return value is zero.
        /// </summary>
        /// <param name="hWnd">A handle to the window that should be activated and brought to the foreground.</param>
        /// <returns>true if the window was brought to the foreground; otherwise, false.</returns>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Gets the bigdata command line flag.
        /// </summary>
        /// <value>The bigdata command line.</value>
        public static bool BigDataCommandLine { get; private set; }

        /// <summary>
        /// Gets the x64 command line.
        /// </summary>
        /// <value>The x64 command line.</value>
        public static bool X64CommandLine { get; private set; }

        /// <summary>
        /// gets if the action is upgrade.
        /// </summary>
        /// <value>If the action is upgrade.</value>
        public static bool IsUpgrade { get; internal set; }

        /// <summary>
        /// Gets the x86 command line.
        /// </summary>
        /// <value>The x86 command line.</value>
        public static bool X86CommandLine { get; private set; }

        /// <summary>
        /// Gets the auto update command line.
        /// </summary>
        /// <value>The auto update command line.</value>
        public static bool AutoUpdateCommandLine { get; private set; }

        /// <summary>
        /// gets if no samples is true.
        /// </summary>
        /// <value>If no samples.</value>
        public static bool Nosamples { get; private set; }

        /// <summary>
        /// Gets the no mongo backup flag
        /// </summary>
        /// <value>The nomongobackup command line.</value>
        public static bool NoMongoBackup { get; private set; }

        /// <summary>
        /// gets the web site port number.
        /// </summary>
        /// <value>The web site port number.</value>
        public static string IISWebsitePort { get; private set; }

        /// <summary>
        /// gets the website name.
        /// </summary>
        /// <value>The website name.</value>
        public static string IISWebsiteName { get; private set; }

        /// <summary>
        /// gets the username.
        /// </summary>
        /// <value>The username.</value>
        public static string UserName { get; private set; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        public static string Password { get; private set; }

        /// <summary>
        /// Gets the serial.
        /// </summary>
        /// <value>The serial.</value>
        public static string Serial { get; private set; }

        /// <summary>
        /// Gets the offline license.
        /// </summary>
        /// <value>The offline license.</value>
        public static string OfflineLicense { get; set; }

        /// <summary>
        /// gets the sleep minutes.
        /// </summary>
        /// <value>The sleep minutes.</value>
        public static string SleepMinutes { get; private set; }

        /// <summary>
        /// Gets the license mode command line.
        /// </summary>
        /// <value>The license mode command line.</value>
        public static bool LicenseModeCommandLine { get; private set; }

        /// <summary>
        /// Static model to keep track of the model of the application.
        /// </summary>
        public static Model.Model Model { get; private set; }

        /// <summary>
        /// Static view to keep track of the current view of the application
        /// </summary>
        public static View.RootView View { get; set; }

        /// <summary>
        /// Dispatcher for handling asnc events 
        /// </summary>
        public static System.Windows.Threading.Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// opens up a new browser window to display an hyperlink based document.
        /// </summary>
        /// <param name="uri">The target uniform resource identifiers.</param>
        public static void LaunchUrl(string uri)
        {
            // The wait cursor is restored in the finally block, so a failed launch still returns
            // the cursor that was showing before.
            var cursor = View.Cursor;
            View.Cursor = Cursors.Wait;
            try
            {
                // With UseShellExecute and the "open" verb, the shell picks the handler for the
                // uri, so a web address opens in the default browser.
                var process = new System.Diagnostics.Process
                {
                    StartInfo =
                    {
                        FileName = uri,
                        UseShellExecute = true,
                        Verb = "open"
                    }
                };
                process.Start();
            }
            finally
            {
                View.Cursor = cursor;
            }

        }

        /// <summary>
        /// Kills a specific process by name.
        /// </summary>
        /// <param name="name">Name of target process.</param>
        public static bool FindAndKillProcess(string name)
        {
            // A process that can't be killed is skipped, so the scan goes on to the rest.
            try
            {
                foreach (var process in System.Diagnostics.Process.GetProcesses())
                {
                    // StartsWith matches by prefix and is case-sensitive, so every process whose
                    // name begins with the given name is killed.
                    if (process.ProcessName.StartsWith(name))
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception)
                        {
                            // already exited, or not ours to kill.
                        }
                    }
                }
            }
            catch (Exception)
            {
                // process already exited.
            }
            // The result is always false, whether or not anything was killed.
            return false;
        }

        /// <summary>
        /// Checks if the user has administrator access rights
        /// </summary>
        /// <returns>true if the user is an administrator; otherwise, false.</returns>
        public bool IsAdministrator()
        {
            bool ret;
            // Any failure to read the current identity is reported as not administrator rather
            // than thrown.
            try
            {
                var identity = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(identity);
                ret = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Entry point of the bootstrapper application.
        /// </summary>
        protected override void Run()
        {
            try
            {
                // The model must exist before anything else, because the help check, the command
                // line parsing and the views all read from it.
                Model = new Model.Model(this);
                //on a help request, exit
                if (Model.Bootstrapper.Command.Action == LaunchAction.Help)
                {
                    // A help request exits here, before the command line is parsed or any window
                    // is built.
                    ViewModel.RootViewModel.ExitInstaller(0);
                    return;
                }

                // The switches are parsed before the view model is built, so the screens can read
                // the static flags from the start.
                SetCommandLineRequest();

                //initialize the view
                var viewModel = new RootViewModel();
                View = new View.RootView(viewModel);

                //show the splash screen
                if(Model.Command.Display == Display.Passive || Model.Command.Display == Display.Full)
                {
                    // The splash is shown only for passive or full display, only when not
                    // rebranded, and never during uninstall.
                    if(!BrandTools.IsRebranded && Model.Command.Action != LaunchAction.Uninstall)
                    {
                        var splashScreen = new SplashScreen(Assembly.GetExecutingAssembly(), "/Resources/Images/All/Splash.png");
                        splashScreen.Show(!BrandTools.IsRebranded);
                        // Keeps the splash on screen for two seconds while the thread is blocked.
                        Thread.Sleep(2000);
                    }
                }

                // Refresh runs after the splash pause, once the view already exists.
                viewModel.Refresh();

                //initialize the dispatcher 
                Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                //if we find updater process, terminate the process asap
                FindAndKillProcess(PrismUpdaterProcess);

                //checks to see if the setup file is executed once [mutex]
                bool acquired = true;
                // An uninstall started by an upgrade bypasses the single-instance check, so the
                // installer doing the upgrade is not refused as a second instance.
                bool skipMutexCheck = Model.Command.Action == LaunchAction.Uninstall && Model.Command.Relation == RelationType.Upgrade;
                // A named mutex in the Global namespace is visible across sessions, so only one
                // setup runs machine-wide.
                using (var mutex = new Mutex(false, MutexName, out acquired))
                {
                    // Waits up to MutexWait (500 ms) for ownership; if another instance holds it,
                    // the else branch shows a message and exits.
                    if (skipMutexCheck || mutex.WaitOne(MutexWait))
                    {
                        //run installation UI and show it.
                        if (Model.Command.Display == Display.Passive || Model.Command.Display == Display.Full)
                        {
                            // With quiet or no display no window is shown, but the dispatcher loop
                            // below still runs so engine callbacks can be processed.
                            View.Run();
                        }
                        // Blocks until the dispatcher is shut down; exit follows only after that.
                        System.Windows.Threading.Dispatcher.Run();
                        ViewModel.RootViewModel.ExitInstaller(0);
                    }
                    else
                    {
                        //fail the installation
                        Model.Engine.Log(LogLevel.Verbose, Localized.Installing.txt_AnotherFenbenoInstallerDetected);
                        // The conflict message box appears only in full display mode; other modes
                        // log it and exit silently.
                        if (Model.Command.Display == Display.Full)
                        {
                            try
                            {
                                // The tiny transparent window exists only so the message box has a
                                // shown owner and appears above other windows.
                                Window dummy = new Window
                                {
                                    // make transparent
                                    AllowsTransparency = true,
                                    Background = Brushes.Transparent,
                                    WindowStyle = System.Windows.WindowStyle.None,
                                    // nowhere to be seen
                                    Top = 0,
                                    Left = 0,
                                    Width = 1,
                                    Height = 1,
                                    // avoid first use interaction with alt-tab
                                    ShowInTaskbar = false
                                };
                                // Must be shown before the message box, because placing the box on
                                // top does not work while the owner is hidden.
                                dummy.Show();

                                // place message box over everything - does not work if owner not shown
                                System.Windows.MessageBox.Show(Localized.Installing.txt_AnotherFenbenoInstallerDetected);

                                dummy.Close();

                                // bring focus back to this app's existing main window
                                System.Diagnostics.Process cProc = System.Diagnostics.Process.GetCurrentProcess();
                                System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName(cProc.ProcessName);
                                // Brings the other running setup window forward, skipping this
                                // process, so the user returns to the installer already running.
                                foreach (System.Diagnostics.Process p in procs.Where(p => p.Id != cProc.Id))
                                {
                                    IntPtr hWnd = p.MainWindowHandle;
                                    // A process with no main window has a zero handle and is
                                    // skipped.
                                    if (hWnd != IntPtr.Zero)
                                    {
                                        SetForegroundWindow(hWnd);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Model.Engine.Log(LogLevel.Verbose, string.Format("Exception occured: {0}", ex.Message));
                            }
                        }
                        // Exits with code 0 even though this instance did not install.
                        ViewModel.RootViewModel.ExitInstaller(0);
                    }
                }
            }
            catch(Exception e)
            {
                // Any startup failure is shown to the user, then the engine is told to quit with
                // -1.
                MessageBox.Show($"The installation failed to start: {e.Message}");

                this.Engine?.Quit(-1);
            }
        }

        /// <summary>
        /// Parses the Burn command line into the static flags; a flag set earlier is never cleared
        /// by a later argument.
        /// </summary>
        public static void SetCommandLineRequest()
        {
            foreach (string cmd in Model.Command.GetCommandLineArgs())
            {
                // Matching uses Contains on the lowercased argument, so "-x86" also matches inside
                // longer arguments.
                if (cmd.ToLower().Contains("-x86"))
                    X86CommandLine = true;
                if (cmd.ToLower().Contains("-x64"))
                    X64CommandLine = true;
                if (cmd.ToLower().Contains("-bigdata"))
                    BigDataCommandLine = true;

                if (cmd.ToLower().Contains("-license"))
                    LicenseModeCommandLine = true;

                var userNameParmName = "-username=";
                // Remove strips as many characters as the prefix length from the start of the
                // original argument, keeping the value's original casing; this assumes the
                // argument begins with the prefix.
                if (cmd.ToLower().Contains(userNameParmName))
                    UserName = cmd.Remove(0, userNameParmName.Length);

                var passwordParmName = "-password=";
                if (cmd.ToLower().Contains(passwordParmName))
                    Password = cmd.Remove(0, passwordParmName.Length);

                var serialParmName = "-serial=";
                if (cmd.ToLower().Contains(serialParmName))
                    Serial = cmd.Remove(0, serialParmName.Length);

                var licenseParmName = "-offlinelicense=";
                if (cmd.ToLower().Contains(licenseParmName))
                    OfflineLicense = cmd.Remove(0, licenseParmName.Length);

                if (cmd.ToLower().Contains("-webname="))
                    IISWebsiteName = cmd.Split('=')[1];
                if (cmd.ToLower().Contains("-webport="))
                    IISWebsitePort = cmd.Split('=')[1];
                if (cmd.ToLower().Contains("-autoupdate"))
                    AutoUpdateCommandLine = true;
                if (cmd.ToLower().Contains("-nosamples"))
                    Nosamples = true;
                if (cmd.ToLower().Contains("-nomongobackup"))
                    NoMongoBackup = true;
                if (cmd.ToLower().Contains("-sleep="))
                    SleepMinutes = cmd.Split('=')[1];
            }

        }
    }
}

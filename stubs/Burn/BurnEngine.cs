// Stand-in for Burn, WiX's native bootstrapper engine, which can't run here. It plays the engine's
// part towards the managed application: variables in memory, the log on standard output, and
// Detect, Plan and Apply answered through the application's callbacks in Burn's order, with
// success and no packages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Stubs.Burn
{
    public class BurnEngine : IBootstrapperEngine
    {
        private const int S_OK = 0;
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _messages = new List<string>();

        /// <summary>
        /// The application that Detect, Plan and Apply answer to.
        /// </summary>
        public IBootstrapperApplication Application { get; set; }

        /// <summary>
        /// The code Quit was called with; null while the application runs.
        /// </summary>
        public int? ExitCode { get; private set; }

        /// <summary>
        /// Whether the bundle is installed, as Detect reports it.
        /// </summary>
        public bool Installed { get; set; }

        /// <summary>
        /// Every line logged so far.
        /// </summary>
        public IList<string> Messages
        {
            get { lock (_messages) return _messages.ToArray(); }
        }

        /// <summary>
        /// Burn's loading of the application: BootstrapperCore.config, beside the program, names
        /// the factory, which creates the application with this engine and the command.
        /// </summary>
        /// <param name="commandLine">The switches for the setup, or null.</param>
        public IBootstrapperApplication Load(LaunchAction action, Display display, string commandLine)
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(AppContext.BaseDirectory, "BootstrapperCore.config"));
            object command = new Command();
            SetField(command, "action", action);
            SetField(command, "display", display);
            if (commandLine != null) SetField(command, "wzCommandLine", commandLine);
            var cmd = (Command)command;
            // The application then gets a fixed WixBundleVersion, whereas Burn sets that variable
            // from the version of the bundle being run.
            Application = new BootstrapperApplicationFactory().Create(this, ref cmd);
            ((BootstrapperApplication)Application).Engine.VersionVariables["WixBundleVersion"] = new Version(8, 1, 0, 0);
            return Application;
        }

        /// <summary>
        /// Always zero in this stub, whereas Burn gives the bundle's package count.
        /// </summary>
        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = 0;
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            pllValue = 0;
            object value;
            if (!_variables.TryGetValue(wzVariable, out value)) return E_NOTFOUND;
            if (value is long) pllValue = (long)value;
            else if (!long.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out pllValue)) return E_INVALIDARG;
            return S_OK;
        }

        /// <summary>
        /// Writes the value and its terminator into the caller's buffer of pcchValue characters;
        /// when it doesn't fit, answers "more data" with the length needed, terminator included,
        /// as Burn does.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            object value;
            if (!_variables.TryGetValue(wzVariable, out value)) return E_NOTFOUND;
            var text = value is Version ? value.ToString() : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (wzValue == IntPtr.Zero || pcchValue < text.Length + 1)
            {
                pcchValue = text.Length + 1;
                return E_MOREDATA;
            }
            var chars = (text + "\0").ToCharArray();
            Marshal.Copy(chars, 0, wzValue, chars.Length);
            pcchValue = text.Length;
            return S_OK;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            pqwValue = 0;
            object value;
            if (!_variables.TryGetValue(wzVariable, out value)) return E_NOTFOUND;
            var version = value as Version;
            if (value is long) pqwValue = (long)value;
            else if (version != null || Version.TryParse(value.ToString(), out version)) pqwValue = ToLong(version);
            else return E_INVALIDARG;
            return S_OK;
        }

        /// <summary>
        /// This and EscapeString below return not-implemented for any input, unlike Burn, which
        /// writes the formatted or escaped string into the caller's buffer.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            return E_NOTIMPL;
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            return E_NOTIMPL;
        }

        /// <summary>
        /// Throws for every condition, whereas Burn evaluates it against its variables and sets pf.
        /// </summary>
        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            throw new NotSupportedException("The engine stand-in evaluates no conditions.");
        }

        public void Log(LogLevel level, string wzMessage)
        {
            var line = string.Format("[{0}] {1}", level, wzMessage);
            lock (_messages) _messages.Add(line);
            Console.WriteLine(line);
        }

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult)
        {
            pnResult = 0;
        }

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            pnResult = 0;
        }

        /// <summary>
        /// This and the two setters below ignore their arguments, whereas Burn records the update
        /// and the payloads' sources.
        /// </summary>
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
        {
        }

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {
        }

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
        {
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            _variables[wzVariable] = llValue;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            if (wzValue == IntPtr.Zero) _variables.Remove(wzVariable);
            else _variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            _variables[wzVariable] = new Version((int)(qwValue >> 48 & 0xFFFF), (int)(qwValue >> 32 & 0xFFFF), (int)(qwValue >> 16 & 0xFFFF), (int)(qwValue & 0xFFFF));
        }

        public void CloseSplashScreen()
        {
        }

        public void Detect(IntPtr hwndParent)
        {
            Application.OnDetectBegin(Installed, 0);
            Application.OnDetectComplete(S_OK);
        }

        public void Plan(LaunchAction action)
        {
            Application.OnPlanBegin(0);
            Application.OnPlanComplete(S_OK);
        }

        /// <summary>
        /// Returns success without elevating, whereas Burn starts its elevated process and may
        /// prompt the user.
        /// </summary>
        public int Elevate(IntPtr hwndParent)
        {
            return S_OK;
        }

        public void Apply(IntPtr hwndParent)
        {
            Application.OnApplyBegin();
            Application.OnElevate();
            Application.OnRegisterBegin();
            Application.OnRegisterComplete(S_OK);
            Application.OnCacheBegin();
            Application.OnCacheComplete(S_OK);
            Application.OnExecuteBegin(0);
            Application.OnExecuteComplete(S_OK);
            Application.OnApplyComplete(S_OK, ApplyRestart.None);
        }

        public void Quit(int dwExitCode)
        {
            ExitCode = dwExitCode;
            Log(LogLevel.Standard, "Quit: " + dwExitCode.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Throws, whereas Burn runs the approved executable elevated with the given arguments.
        /// </summary>
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {
            throw new NotSupportedException("The engine stand-in launches nothing.");
        }

        private static void SetField(object command, string name, object value)
        {
            typeof(Command).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
        }

        private static long ToLong(Version v)
        {
            return ((long)v.Major << 48) | ((long)v.Minor << 32) | ((long)Math.Max(v.Build, 0) << 16) | (long)Math.Max(v.Revision, 0);
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Stubs.Burn;

namespace Host
{
    /// <summary>
    /// Burn's part: loads WixUX through BootstrapperCore.config with the engine stand-in and a
    /// command, then starts it. Usage: Host [install|modify|uninstall|help] [switches for the setup...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Burn's host gives the application's domain BootstrapperCore.config as its configuration.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(AppContext.BaseDirectory, "BootstrapperCore.config"));

            LaunchAction action;
            if (args.Length == 0 || !Enum.TryParse(args[0], true, out action)) action = LaunchAction.Install;
            object command = new Command();
            SetField(command, "action", action);
            SetField(command, "display", Display.Full);
            if (args.Length > 1) SetField(command, "wzCommandLine", string.Join(" ", args, 1, args.Length - 1));
            var cmd = (Command)command;

            var engine = new BurnEngine();
            var application = new BootstrapperApplicationFactory().Create(engine, ref cmd);
            engine.Application = application;
            ((BootstrapperApplication)application).Engine.VersionVariables["WixBundleVersion"] = new Version(8, 1, 0, 0);
            Console.WriteLine("Created " + application.GetType().FullName + " for " + action);

            try
            {
                // Burn calls this; BootstrapperCore then starts the STA thread that WixUx.Run and its
                // WPF window need. This host is net10.0 without WPF, so it never gets as far as
                // WixUx.Run: that runs only under Burn, on .NET Framework 4.8.
                application.OnStartup();
            }
            catch (PlatformNotSupportedException e)
            {
                Console.WriteLine("Stopped where the WPF thread starts (Windows only): " + e.Message);
                return 1;
            }
            Console.WriteLine("Exit code: " + (engine.ExitCode.HasValue ? engine.ExitCode.Value.ToString() : "none"));
            return engine.ExitCode ?? 0;
        }

        private static void SetField(object command, string name, object value)
        {
            typeof(Command).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
        }
    }
}

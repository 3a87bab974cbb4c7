using System;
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
            LaunchAction action;
            if (args.Length == 0 || !Enum.TryParse(args[0], true, out action)) action = LaunchAction.Install;

            var engine = new BurnEngine();
            var application = engine.Load(action, Display.Full, args.Length > 1 ? string.Join(" ", args, 1, args.Length - 1) : null);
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
    }
}

using System;
using System.IO;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Prism.Setup.UX;
using Stubs.Burn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WixUX.Tests
{
    /// <summary>
    /// Starts the application as Burn does: BootstrapperApplicationFactory reads
    /// BootstrapperCore.config and creates WixUx with the engine and the command; then the model
    /// that WixUx.Run makes first.
    /// </summary>
    internal static class Burn
    {
        public static BurnEngine Start(LaunchAction action = LaunchAction.Install, Display display = Display.Full)
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(AppContext.BaseDirectory, "BootstrapperCore.config"));
            var engine = new BurnEngine();
            object command = new Command();
            SetField(command, "action", action);
            SetField(command, "display", display);
            var cmd = (Command)command;
            var application = new BootstrapperApplicationFactory().Create(engine, ref cmd);
            engine.Application = application;
            typeof(WixUx).GetProperty("Model").SetValue(null, new Prism.Setup.UX.Model.Model((BootstrapperApplication)application));
            WixUx.Model.Engine.VersionVariables["WixBundleVersion"] = new Version(8, 1, 0, 0);
            return engine;
        }

        private static void SetField(object command, string name, object value)
        {
            typeof(Command).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
        }
    }
}

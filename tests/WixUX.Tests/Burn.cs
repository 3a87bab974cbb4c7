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
            var engine = new BurnEngine();
            var application = engine.Load(action, display, null);
            typeof(WixUx).GetProperty("Model").SetValue(null, new Prism.Setup.UX.Model.Model((BootstrapperApplication)application));
            return engine;
        }
    }
}

/*
 * Tests leaving the installer after an uninstall. The bundle's log files are copied to the
 * deployment folder unless user data is being removed, and the exit code is passed on to the
 * engine. Each test gets its own temporary folder, which Dispose deletes along with its contents.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Prism.Setup.UX;
using Prism.Setup.UX.ViewModel;
using Xunit;

namespace WixUX.Tests.ViewModel
{
    public class RootViewModelTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("wixux").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string WriteLogs()
        {
            // Longer than the 80 characters that BootstrapperCore first asks a string variable in.
            var logs = Directory.CreateDirectory(Path.Combine(_folder, "logs of a setup whose path is longer than the first buffer")).FullName;
            // Three names start with Setup, the bundle log's name. Other.log doesn't, and it must
            // not be copied.
            foreach (var name in new[] { "Setup.log", "Setup.log.html", "Setup_001_package.log", "Other.log" })
            {
                File.WriteAllText(Path.Combine(logs, name), name);
            }
            // The deployment folder isn't created here, and the second test checks that it stays
            // absent.
            RootViewModel.FenbenoDeploymentDir = Path.Combine(_folder, "Deployment");
            return Path.Combine(logs, "Setup.log");
        }

        [Fact]
        public void UninstallExitCopiesTheBundleLogsAndQuits()
        {
            var engine = Burn.Start(LaunchAction.Uninstall, Display.Full);
            WixUx.Model.Engine.StringVariables["WixBundleLog"] = WriteLogs();
            // With remove_prism_data set to 0, the logs are expected to be copied.
            WixUx.Model.Engine.StringVariables["remove_prism_data"] = "0";

            var started = DateTime.UtcNow;
            RootViewModel.ExitInstaller(3);

            // Exit must come back within 4 seconds, and the copy must hold only the Setup files.
            // The names are sorted ordinally so the comparison is stable.
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(4));
            Assert.Equal(new[] { "Setup.log", "Setup.log.html", "Setup_001_package.log" },
                Directory.GetFiles(RootViewModel.FenbenoDeploymentDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(3, engine.ExitCode);
        }

        [Fact]
        public void RemovingUserDataCopiesNoLogs()
        {
            var engine = Burn.Start(LaunchAction.Uninstall, Display.Full);
            WixUx.Model.Engine.StringVariables["WixBundleLog"] = WriteLogs();
            WixUx.Model.Engine.StringVariables["remove_prism_data"] = "1";

            RootViewModel.ExitInstaller(0);

            Assert.False(Directory.Exists(RootViewModel.FenbenoDeploymentDir));
            Assert.Equal(0, engine.ExitCode);
        }
    }
}

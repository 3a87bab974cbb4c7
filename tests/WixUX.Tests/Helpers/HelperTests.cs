/*
 * Tests finding and stopping running processes by name, and the brand helpers. The processes are
 * copies of sleep that NamedProcess starts under the names the code looks for.
 */
using System.Linq;
using Prism.Setup.UX.Branding;
using Prism.Setup.UX.Process;
using Prism.Setup.UX.Resources.Localized;
using Xunit;

namespace WixUX.Tests.Helpers
{
    public class HelperTests
    {
        [Fact]
        public void RunningProcessIsFoundAndKilled()
        {
            var process = NamedProcess.Start("wixuxprism");
            var prism = new PrismProcess("wixuxprism", "Prism probe", true);

            Assert.True(prism.IsRunning);
            // TryKillProcess must report success and leave the process exited, after which
            // IsRunning turns false.
            Assert.True(prism.TryKillProcess());
            Assert.True(process.HasExited);
            Assert.False(prism.IsRunning);
        }

        [Fact]
        public void OnlyRunningProcessesThatPromptAreListedToClose()
        {
            var studio = NamedProcess.Start(Process.process_name_studio);
            var service = NamedProcess.Start(Process.process_name_psm);
            try
            {
                // Both processes are running. With true, only the studio process is listed; with
                // false, the psm process is listed too and seen as running.
                Assert.Equal(new[] { Process.process_name_studio }, new PrismProcesses(true).Select(p => p.Name));
                Assert.Contains(new PrismProcesses(false), p => p.Name == Process.process_name_psm && p.IsRunning);
            }
            finally
            {
                studio.Kill();
                service.Kill();
            }
        }

        [Fact]
        public void ShippedBrandIsTheProductsOwnAndFillsTexts()
        {
            Assert.False(BrandTools.IsRebranded);
            Assert.True(BrandTools.IsSupportWebsiteAccessAllowed);
            // Convert must put the brand name and the version into the text's two format items.
            Assert.Equal("A newer version of Fenbeno (9.1.2) is installed. Uninstall it before you install this version.",
                BrandTools.Convert(Validation.error_DownGradeDetected, Brand.brand, "9.1.2"));
        }
    }
}

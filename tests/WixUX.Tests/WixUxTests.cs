/*
 * Starts a process named "wixuxupdater1", kills by the prefix "wixuxupdater", and checks the
 * process then exits.
 */
using Prism.Setup.UX;
using Xunit;

namespace WixUX.Tests
{
    public class WixUxTests
    {
        [Fact]
        public void ProcessesStartingWithTheNameAreKilled()
        {
            var process = NamedProcess.Start("wixuxupdater1");

            Assert.False(WixUx.FindAndKillProcess("wixuxupdater"));

            // Waits at most 5000 ms for the kill to end the process.
            Assert.True(process.WaitForExit(5000));
        }
    }
}

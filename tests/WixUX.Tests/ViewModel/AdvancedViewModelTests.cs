/*
 * Tests the advanced screen's port field. Two loopback listeners hold real ports during each test:
 * one stands for the installed web site's port, the other for a port taken by something else. The
 * Discovery service supplies the installed port, and the bundle's websitePortVar variable supplies
 * the requested one.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Prism.Setup.UX;
using Prism.Setup.UX.Configuration;
using Prism.Setup.UX.IIS;
using Prism.Setup.UX.ViewModel;
using Stubs.Servers;
using Xunit;

namespace WixUX.Tests.ViewModel
{
    public class AdvancedViewModelTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port. Both ports stay held until Dispose stops the
        /// listeners.
        /// </summary>
        private readonly TcpListener _web = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpListener _other = new TcpListener(IPAddress.Loopback, 0);

        public AdvancedViewModelTests()
        {
            Burn.Start();
            _web.Start();
            _other.Start();
        }

        public void Dispose()
        {
            _web.Stop();
            _other.Stop();
        }

        private static string Port(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        }

        private static AdvancedViewModel Advanced()
        {
            // The constructor needs WPF; the port's getter and setter don't.
            var ivm = (InstallationViewModel)RuntimeHelpers.GetUninitializedObject(typeof(InstallationViewModel));
            return new AdvancedViewModel(ivm, InstallationState.DetectedPresent);
        }

        [Fact]
        public void PortOfTheInstalledWebIsFreeForItAndAnotherHeldPortIsUsed()
        {
            using (var discovery = new DiscoveryServiceStub("{\"listenPort\":" + Port(_web) + "}"))
            {
                Environment.SetEnvironmentVariable(ConfigGetter.DiscoveryUrlSetting, discovery.Url);
                var advanced = Advanced();

                Assert.Equal(Port(_web), advanced.PortText);
                // The held port is the installed site's own, so it doesn't count as used.
                Assert.False(advanced.IsPortUsed);

                advanced.PortText = Port(_other);
                Assert.True(advanced.IsPortUsed);
            }
        }

        [Fact]
        public void FreshInstallMovesTheBundlesHeldPortToTheNextFreeOne()
        {
            using (var discovery = new DiscoveryServiceStub("{}"))
            {
                Environment.SetEnvironmentVariable(ConfigGetter.DiscoveryUrlSetting, discovery.Url);
                // webSitePort is static, and another test leaves a value in it. Clearing it here
                // lets the bundle variable decide the port.
                IISFunctions.webSitePort = null;
                WixUx.Model.Engine.StringVariables["websitePortVar"] = Port(_web);

                var port = int.Parse(Advanced().PortText);

                Assert.True(port > int.Parse(Port(_web)));
                // The moved port must also be written back to the bundle variable, so the second
                // view model below reads it and finds it free.
                Assert.Equal(port.ToString(), WixUx.Model.Engine.StringVariables["websitePortVar"]);
                Assert.False(Advanced().IsPortUsed);
            }
        }
    }
}

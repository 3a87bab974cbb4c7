/*
 * Tests that the licence screen refuses every way of activating when the licence server refuses or
 * can't be reached, and that it picks the alert matching the cause. The same view model is reused,
 * so each assertion checks the alert left by the attempt just before it.
 */
using System;
using System.Runtime.CompilerServices;
using Prism.Licensing;
using Prism.Setup.UX.Enviorments;
using Prism.Setup.UX.Resources.Localized;
using Prism.Setup.UX.ViewModel;
using Stubs.Servers;
using WixUX.Tests.Services;
using Xunit;

namespace WixUX.Tests.ViewModel
{
    public class LicenseViewModelTests
    {
        [Fact]
        public void RefusedOrUnreachableLicenceIsNotTakenAndTheAlertSaysWhy()
        {
            Burn.Start();
            // The installation's constructor needs WPF; the licence screen's calls don't.
            var ivm = (InstallationViewModel)RuntimeHelpers.GetUninitializedObject(typeof(InstallationViewModel));
            var license = new LicenseViewModel(ivm, InstallationState.DetectedAbsent, true)
            {
                Email = "user@corp.example",
                Password = "secret",
                SerialNumber = "SERIAL-1",
                FirewallKey = "offline key"
            };

            using (var server = new LicenceServiceStub())
            {
                Environment.SetEnvironmentVariable(PrismSetupEnvironment.ServerUrlSetting, server.Url);
                // This server answers every request with 403, so sign-in and serial activation
                // both fail, each with its own invalid-licence title.
                Assert.False(license.TryActivate(RegistrationState.SignIn));
                Assert.Equal(License.txt_licenseInvalidSignIn, license.AlertTitle);
                Assert.False(license.TryActivate(RegistrationState.SerialNumber));
                Assert.Equal(License.txt_licenseInvalidSerial, license.AlertTitle);
            }

            Environment.SetEnvironmentVariable(PrismSetupEnvironment.ServerUrlSetting, ServiceTests.DeadUrl());
            // With no listener, the serial attempt must report no connection rather than an
            // invalid serial.
            Assert.False(license.TryActivate(RegistrationState.SerialNumber));
            Assert.Equal(License.txt_licenseNoConnection, license.AlertTitle);
            // The offline key is expected to fail with both the invalid-key title and its
            // description.
            Assert.False(license.TryActivate(RegistrationState.FireWalled));
            Assert.Equal(License.txtLicenseInvalidKey, license.AlertTitle);
            Assert.Equal(License.txtLicenseInvalidKeydDesc, license.AlertText);
            Assert.False(LicenseManagement.Instance.HasLicense);
        }
    }
}

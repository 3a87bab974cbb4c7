/*
 * Checks that the OxygenLicense state is not OxigenDown, skipping the check and passing on
 * rebranded builds. The state is read up to three times: after a 5-second wait, after 20 more
 * seconds, and after the service is stopped and then started with 15-second waits each. Only a
 * third OxigenDown result fails the check. Reset is called before each State read, and the two
 * SetService results are not checked.
 */
using System;
using System.ServiceProcess;
using Prism.Setup.UX.Launcher;

namespace Prism.Setup.UX.FeatureTree.Tests
{
    public class TestPrismOxygen : TestBase
    {
        public override bool Execute()
        {
            var successfulConfig = true;

            try
            {
                if (!Branding.BrandTools.IsRebranded)
                {
                    System.Threading.Thread.Sleep(5 * 1000);
                    OxygenLicense.Reset();
                    if (OxygenLicense.Instance.State == Prism.Runtime.Base.Oxygen.OxygenLicensing.State.OxigenDown)
                    {
                        System.Threading.Thread.Sleep(20 * 1000);
                        OxygenLicense.Reset();
                        if (OxygenLicense.Instance.State == Prism.Runtime.Base.Oxygen.OxygenLicensing.State.OxigenDown)
                        {
                            // Stop comes first so that the service is restarted; if it is already
                            // stopped, this call returns AlreadySet and the start still follows.
                            SetService("Fenbeno.oxygen", 15 * 1000, ServiceControllerStatus.Stopped);
                            SetService("Fenbeno.oxygen", 15 * 1000, ServiceControllerStatus.Running);
                            OxygenLicense.Reset();
                            if (OxygenLicense.Instance.State == Prism.Runtime.Base.Oxygen.OxygenLicensing.State.OxigenDown)
                            {
                                successfulConfig = false;
                                ErrorMessage = TrackingErrorMessage = "Failed to validate account license";
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                successfulConfig = false;
                ErrorMessage = TrackingErrorMessage = "Failed to validate account license";
            }
            return successfulConfig;
        }
    }
}

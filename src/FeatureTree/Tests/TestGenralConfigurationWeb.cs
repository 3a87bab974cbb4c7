/*
 * Runs the "web" system check, which returns a JSON array of results, and passes only when every
 * item's testStatus is PASS in any letter case; an empty array also passes. The first other item
 * stops the scan and supplies both messages, with TrackingErrorMessage prefixed by its testName,
 * for example "Port: busy". JSON that cannot be parsed, or an item without testStatus, ends in the
 * catch with the generic text.
 */
using System;
using Newtonsoft.Json.Linq;
using Prism.Setup.UX.Launcher;

namespace Prism.Setup.UX.FeatureTree.Tests
{
    public class TestGenralConfigurationWeb : TestBase
    {
        public override bool Execute()
        {
            try
            {
                var results = JArray.Parse(OxygenLicense.Instance.Info.systemCheck("web"));
                foreach (var item in results)
                {
                    if (item["testStatus"].ToString().ToUpper() == "PASS") continue;

                    // Any message the item has is copied; a missing or blank one gets the generic
                    // text.
                    if (item["errorMessage"] != null)
                    {
                        ErrorMessage = item["errorMessage"].ToString();
                        if(string.IsNullOrWhiteSpace(ErrorMessage))
                            ErrorMessage = "Failed to perform system check";
                    }
                    else
                        ErrorMessage = "Failed to perform system check";

                    if (item["testName"] != null)
                        TrackingErrorMessage = item["testName"].ToString() + ": " + ErrorMessage;
                    else
                        TrackingErrorMessage = ErrorMessage;
                    return false;
                }
            }
            catch(Exception)
            {
                TrackingErrorMessage = ErrorMessage = "Failed to perform system check";
                return false;
            }
            return true;
        }
    }
}

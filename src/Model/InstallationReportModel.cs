/*
 * Builds tracking events as JSON text by hand and posts them to the tracking URL, which an
 * environment variable can override. SendTrack does the work on the calling thread and turns any
 * failure into a verbose log line, while SendTrackAsync runs it on a task. CommonStpEndTrackingAtr
 * prepares attribute values that are already JSON-encoded, which is the form SendTrack expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;
using Prism.FenbenoClient;
using Prism.Setup.UX.ViewModel;

namespace Prism.Setup.UX.Model
{
    /// <summary>
    /// Sends the setup's tracking events.
    /// </summary>
    public static class InstallationReportModel
    {
        public const string TrackingUrlSetting = "PRISM_SETUP_TRACKING_URL";
        public const string DefaultTrackingUrl = "https://tracking.example/api/track";

        /// <summary>
        /// Posts one event as JSON; the attribute values are JSON already and go in as they are.
        /// Failures are logged, never thrown.
        /// </summary>
        public static void SendTrack(string level, string category, string eventName, List<KeyValuePair<string, string>> attributes)
        {
            try
            {
                // Keys are quoted and escaped here, but values are pasted in raw, so a string
                // value must already carry its quotes; for example ("upgrade", "true") becomes
                // "upgrade":true.
                var attrs = (attributes ?? new List<KeyValuePair<string, string>>()).Select(a => JsonConvert.ToString(a.Key) + ":" + a.Value);
                // Doubled braces are literal braces in string.Format; with no attributes the text
                // ends in "attributes":{}}.
                var json = string.Format("{{\"level\":{0},\"category\":{1},\"event\":{2},\"attributes\":{{{3}}}}}",
                    JsonConvert.ToString(level), JsonConvert.ToString(category), JsonConvert.ToString(eventName), string.Join(",", attrs));
                HttpFenbenoClient.HttpPostRequest(Environment.GetEnvironmentVariable(TrackingUrlSetting) ?? DefaultTrackingUrl, json);
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Verbose, string.Format("Tracking {0} not sent: {1}", eventName, e.Message));
            }
        }

        public static void SendTrackAsync(string level, string category, string eventName, List<KeyValuePair<string, string>> attributes)
        {
            // The task is not awaited, and SendTrack catches its own exceptions, so the caller
            // never sees a failure.
            Task.Factory.StartNew(() => SendTrack(level, category, eventName, attributes));
        }

        /// <summary>
        /// The attributes every end-of-setup event carries.
        /// </summary>
        public static List<KeyValuePair<string, string>> CommonStpEndTrackingAtr(InstallationViewModel ivm)
        {
            // String values go through JsonConvert.ToString to become quoted JSON, while upgrade
            // is a bare JSON boolean; a missing installed version is sent as an empty string.
            return new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("version", JsonConvert.ToString(ivm.InstallationVersion.ToString())),
                new KeyValuePair<string, string>("oldversion", JsonConvert.ToString(ivm.InstalledVersion ?? string.Empty)),
                new KeyValuePair<string, string>("upgrade", ivm.Upgrade ? "true" : "false"),
                new KeyValuePair<string, string>("stptype", JsonConvert.ToString(InstallationViewModel.InitialState)),
                new KeyValuePair<string, string>("state", JsonConvert.ToString(ivm.State.ToString())),
                new KeyValuePair<string, string>("machineid", JsonConvert.ToString(ivm.MachineID))
            };
        }
    }
}

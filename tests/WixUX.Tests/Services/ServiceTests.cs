/*
 * Tests the setup's calls to outside services against local HTTP servers: the web configuration
 * read from the Discovery service, the site settings file, tracking events posted as JSON, and the
 * licence check. Addresses and file paths reach the code through environment variables, which stay
 * set for the whole process. Parallel tests are disabled for the assembly, so each test sets the
 * variables it needs before calling in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Prism.Setup.UX.Configuration;
using Prism.Setup.UX.FeatureTree;
using Prism.Setup.UX.IIS;
using Prism.Setup.UX.Launcher;
using Prism.Setup.UX.Model;
using Prism.Setup.UX.ViewModel;
using Stubs.Servers;
using Xunit;

namespace WixUX.Tests.Services
{
    public class ServiceTests
    {
        internal static string DeadUrl()
        {
            // Returns a loopback address on a port that was free a moment ago, so requests to it
            // are expected to find no listener.
            return "http://127.0.0.1:" + StubServer.FreePort();
        }

        [Fact]
        public void ConfigurationComesFromTheDiscoveryService()
        {
            using (var discovery = new DiscoveryServiceStub("{\"listenPort\":8081,\"sslEnabled\":true,\"mainHostUrl\":\"bi.corp.example\"}"))
            {
                Environment.SetEnvironmentVariable(ConfigGetter.DiscoveryUrlSetting, discovery.Url);

                // The port comes back as text, just as it is served in the JSON.
                Assert.Equal("8081", ConfigGetter.MainListenPort);
                Assert.True(ConfigGetter.SslEnabled);
                Assert.Equal("bi.corp.example", ConfigGetter.MainHostUrl);
            }
        }

        [Fact]
        public void WithoutDiscoveryThePortIsEmptyAndSslThrows()
        {
            Burn.Start();
            Environment.SetEnvironmentVariable(ConfigGetter.DiscoveryUrlSetting, DeadUrl());

            // With no service reachable, the port falls back to an empty string, while SslEnabled
            // has no fallback and throws.
            Assert.Equal(string.Empty, ConfigGetter.MainListenPort);
            Assert.ThrowsAny<Exception>(() => ConfigGetter.SslEnabled);
        }

        [Fact]
        public void SiteSettingsAreWrittenAndOtherSettingsKept()
        {
            Burn.Start();
            // The web folder doesn't exist yet, so the first flush must create it before writing
            // the file.
            var file = Path.Combine(Directory.CreateTempSubdirectory("wixux").FullName, "web", "serviceSettings.json");
            Environment.SetEnvironmentVariable(IISFunctions.ServiceSettingsFileSetting, file);
            IISFunctions.webSiteName = "Fenbeno Web";
            IISFunctions.webSitePort = "8082";

            IISFunctions.flushProps();
            var settings = JObject.Parse(File.ReadAllText(file));
            // Adds a setting the code doesn't manage between the two flushes. The second flush
            // must keep it while updating the port.
            settings["LogLevel"] = "debug";
            File.WriteAllText(file, settings.ToString());
            IISFunctions.webSitePort = "8083";
            IISFunctions.flushProps();

            settings = JObject.Parse(File.ReadAllText(file));
            Assert.Equal("Fenbeno Web", (string)settings["WebSiteName"]);
            Assert.Equal("8083", (string)settings["WebSitePort"]);
            Assert.Equal("debug", (string)settings["LogLevel"]);
        }

        /// <summary>
        /// The tracking event that send posts, as the tracking server receives it.
        /// </summary>
        private static JObject PostedEvent(Action send)
        {
            var url = DeadUrl() + "/track/";
            using (var listener = new HttpListener())
            {
                // HttpListener prefixes must end with a slash, hence /track/.
                listener.Prefixes.Add(url);
                listener.Start();
                // The wait for a request starts before send runs, so an early post isn't missed.
                // Closing the response answers the sender.
                var received = listener.GetContextAsync().ContinueWith(t =>
                {
                    var body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                    t.Result.Response.Close();
                    return body;
                });
                Environment.SetEnvironmentVariable(InstallationReportModel.TrackingUrlSetting, url);

                send();

                // Fails the test if nothing arrives within 10 seconds, instead of blocking
                // forever.
                Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
                return JObject.Parse(received.Result);
            }
        }

        [Fact]
        public void TrackingEventIsPostedAsJson()
        {
            Burn.Start();

            // Attribute values are passed as JSON literals. The error is a quoted JSON string with
            // escaped inner quotes, and upgrade's true must arrive as a boolean, not as text.
            var json = PostedEvent(() => InstallationReportModel.SendTrack("err", "stp_end", "stp_fail", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("error", "\"Failed \\\"web\\\"\""),
                new KeyValuePair<string, string>("upgrade", "true")
            }));

            Assert.Equal("err", (string)json["level"]);
            Assert.Equal("stp_end", (string)json["category"]);
            Assert.Equal("stp_fail", (string)json["event"]);
            Assert.Equal("Failed \"web\"", (string)json["attributes"]["error"]);
            Assert.True((bool)json["attributes"]["upgrade"]);
        }

        [Fact]
        public void FailedComponentCheckIsTrackedWithItsMessageAndShown()
        {
            Burn.Start();
            // The installation's constructor needs WPF; the component checks don't.
            var ivm = (InstallationViewModel)RuntimeHelpers.GetUninitializedObject(typeof(InstallationViewModel));
            // The class name matches no check, and its quote shows that the name is escaped in the
            // posted JSON.
            var check = new Test { ClassName = "Missing\"Check", Title = "Checking", MaxRetryCount = 1 };
            var feature = new Feature { Id = "PrismWebFeature", Selected = true };
            feature.Tests.Add(check);
            var group = new FeatureGroup();
            group.Features.Add(feature);
            var type = new InstallationType();
            type.Groups.Add(group);
            ivm.FeatureTreeInstallation = new Prism.Setup.UX.FeatureTree.FeatureTree();
            ivm.FeatureTreeInstallation.InstallationTypes.Add(type);

            // The tree holds one selected feature with this one check, so running the checks again
            // reaches only this check.
            var json = PostedEvent(() => ivm.TestAgainCommand.Execute(null));

            Assert.Equal("stp_fail", (string)json["event"]);
            Assert.StartsWith("Missing\"Check could not run", (string)json["attributes"]["error"]);
            // CheckingError may be set later than the post, so the test polls it for up to 5
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => !string.IsNullOrEmpty(ivm.CheckingError), 5000));
            Assert.Equal(check.ErrorMessage, ivm.CheckingError);
        }

        [Fact]
        public void TrackingToADeadAddressIsLoggedNotThrown()
        {
            var engine = Burn.Start();
            Environment.SetEnvironmentVariable(InstallationReportModel.TrackingUrlSetting, DeadUrl() + "/track");

            // A null attribute list is accepted, and the failed post must end up as an engine log
            // message rather than an exception.
            InstallationReportModel.SendTrack("info", string.Empty, "stp_uninstall", null);

            Assert.Contains(engine.Messages, m => m.Contains("Tracking stp_uninstall not sent"));
        }

        [Fact]
        public void ReachableLicenceServicePassesTheLicenceCheck()
        {
            Burn.Start();
            using (var service = new LicenceServiceStub())
            {
                Environment.SetEnvironmentVariable(OxygenLicense.ServiceUrlSetting, service.Url);
                var test = new Test { ClassName = "TestPrismOxygen" };
                bool? result = null;

                // The server answers 403 to every request, so it is reachable but refusing. The
                // check is still expected to report a pass through the callback and leave no error
                // message.
                test.Execute(passed => result = passed);

                Assert.True(result);
                Assert.Null(test.ErrorMessage);
            }
        }
    }
}

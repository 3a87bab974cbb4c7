using System;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Prism.Setup.UX.Configuration
{
    /// <summary>
    /// The installed product's web configuration, as its Discovery service on this machine
    /// serves it.
    /// </summary>
    public static class ConfigGetter
    {
        public const string DiscoveryUrlSetting = "PRISM_SETUP_DISCOVERY_URL";
        public const string DefaultDiscoveryUrl = "http://localhost:3030";
        private const string WebConfigurationPath = "/configuration/web";

        /// <summary>
        /// The port the web listened on before this setup changed it.
        /// </summary>
        public static string OriginalListenPort { get; set; }

        /// <summary>
        /// The web's listen port; empty when the product isn't configured or the service can't be
        /// reached.
        /// </summary>
        public static string MainListenPort
        {
            get
            {
                try
                {
                    var port = GetWebConfiguration()["listenPort"];
                    return port == null ? string.Empty : port.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Whether the web serves https; throws when the service can't be reached.
        /// </summary>
        public static bool SslEnabled
        {
            get { return (bool)GetWebConfiguration()["sslEnabled"]; }
        }

        /// <summary>
        /// The web's host name; throws when the service can't be reached.
        /// </summary>
        public static string MainHostUrl
        {
            get { return (string)GetWebConfiguration()["mainHostUrl"]; }
        }

        private static JObject GetWebConfiguration()
        {
            var url = (Environment.GetEnvironmentVariable(DiscoveryUrlSetting) ?? DefaultDiscoveryUrl).TrimEnd('/') + WebConfigurationPath;
            using (var client = new WebClient())
            {
                return JObject.Parse(client.DownloadString(url));
            }
        }
    }
}

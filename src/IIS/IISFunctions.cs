using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json.Linq;
using Prism.Setup.UX.Helper;
using Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.IIS
{
    /// <summary>
    /// The web site's name and port, kept in the web service's settings file.
    /// </summary>
    public static class IISFunctions
    {
        public const string ServiceSettingsFileSetting = "PRISM_SETUP_SERVICE_SETTINGS_FILE";
        public const string WebSiteNameKey = "WebSiteName";
        public const string WebSitePortKey = "WebSitePort";

        public static string webSiteName = ReadProp(WebSiteNameKey);
        public static string webSitePort = ReadProp(WebSitePortKey);

        /// <summary>
        /// The web service's settings file; it is there once the product has been installed.
        /// </summary>
        public static string serviceSettingsFile
        {
            get
            {
                return Environment.GetEnvironmentVariable(ServiceSettingsFileSetting)
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Brand.brand_company, "PrismWeb", "serviceSettings.json");
            }
        }

        /// <summary>
        /// Writes the site's name and port into the settings file, keeping its other settings.
        /// </summary>
        public static void flushProps()
        {
            try
            {
                var settings = ReadSettings() ?? new JObject();
                settings[WebSiteNameKey] = webSiteName;
                settings[WebSitePortKey] = webSitePort;
                Directory.CreateDirectory(Path.GetDirectoryName(serviceSettingsFile));
                File.WriteAllText(serviceSettingsFile, settings.ToString());
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Error, "Could not save the web site settings: " + e.Message);
            }
        }

        /// <summary>
        /// An older version kept the name and port under the product's registry key: they move
        /// into the settings file when it isn't there yet.
        /// </summary>
        public static void oldRegToFileConvert()
        {
            if (File.Exists(serviceSettingsFile)) return;
            var name = RegistryHelper.GetKeyValue(WebSiteNameKey);
            var port = RegistryHelper.GetKeyValue(WebSitePortKey);
            if (name == null && port == null) return;
            webSiteName = name ?? webSiteName;
            webSitePort = port ?? webSitePort;
            flushProps();
        }

        /// <summary>
        /// One request to the local site so that it starts; failures are ignored.
        /// </summary>
        public static void WarmupIIS()
        {
            var url = "http://localhost:" + webSitePort + "/";
            Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadString(url);
                    }
                }
                catch (Exception)
                {
                    // the site answers later, the component checks wait for it
                }
            });
        }

        private static string ReadProp(string key)
        {
            var settings = ReadSettings();
            return settings == null ? null : (string)settings[key];
        }

        private static JObject ReadSettings()
        {
            try
            {
                return File.Exists(serviceSettingsFile) ? JObject.Parse(File.ReadAllText(serviceSettingsFile)) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

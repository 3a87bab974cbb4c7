using System;
using System.Globalization;
using Microsoft.Win32;
using Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Helper
{
    /// <summary>
    /// Reads the installed product's values under HKLM\SOFTWARE\&lt;company&gt;\&lt;product&gt;.
    /// </summary>
    public static class RegistryHelper
    {
        public const string RegKeyWebSitePort = "WebSitePort";

        public static string ProductKey
        {
            get { return @"SOFTWARE\" + Brand.brand_company + @"\" + Brand.brand_product; }
        }

        /// <summary>
        /// The web site's port; false when the key or value is missing or not a number.
        /// </summary>
        public static bool TryGetPort(out int port)
        {
            return int.TryParse(GetKeyValue(RegKeyWebSitePort), NumberStyles.Integer, CultureInfo.InvariantCulture, out port);
        }

        /// <summary>
        /// A value of the product's key as text, or null when it can't be read.
        /// </summary>
        public static string GetKeyValue(string name)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(ProductKey))
                {
                    var value = key == null ? null : key.GetValue(name);
                    return value == null ? null : value.ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

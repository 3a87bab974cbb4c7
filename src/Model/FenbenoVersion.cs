/*
 * Writes or removes the bundle's version as the Version value under the product's key in the
 * 64-bit view of HKLM. Both public methods go through Update, which opens or creates that key,
 * applies the change and logs any failure to the engine instead of throwing.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Prism.Setup.UX.Helper;

namespace Prism.Setup.UX.Model
{
    /// <summary>
    /// The installed bundle's version under the product's registry key.
    /// </summary>
    public static class FenbenoVersion
    {
        public const string VersionValue = "Version";

        public static void SetVersion()
        {
            Update(key => key.SetValue(VersionValue, WixUx.Model.Version.ToString()));
        }

        public static void DelVersion()
        {
            // Passing false makes deleting a value that isn't there a no-op rather than an error.
            Update(key => key.DeleteValue(VersionValue, false));
        }

        private static void Update(Action<RegistryKey> change)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.CreateSubKey(RegistryHelper.ProductKey))
                {
                    change(key);
                }
            }
            catch (Exception e)
            {
                WixUx.Model.Engine.Log(LogLevel.Error, "Could not update the product's version: " + e.Message);
            }
        }
    }
}

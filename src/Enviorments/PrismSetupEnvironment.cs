/*
 * Reports machine facts used during setup: the licensing server address, the total number of
 * processor cores, and the physical memory in gigabytes. Each value is read fresh on every access.
 * The server address can be overridden by an environment variable, and the two hardware readings
 * fall back to fixed values when their query throws.
 */
using System;
using System.Management;
using Microsoft.VisualBasic.Devices;
using Newtonsoft.Json.Linq;

namespace Prism.Setup.UX.Enviorments
{
    public static class PrismSetupEnvironment
    {
        private const string ServerUrlConst = "https://licensing.example";

        /// <summary>
        /// Bytes per gigabyte (2^30); RamCounter divides total physical memory by it, so 8589934592
        /// bytes give 8.
        /// </summary>
        public const double Gigabyte = 1024.0 * 1024 * 1024;

        /// <summary>
        /// The environment variable that points the licensing server elsewhere.
        /// </summary>
        public const string ServerUrlSetting = "PRISM_SETUP_LICENSING_URL";

        public static string ServerUrl {
            // Only an unset variable triggers the fallback; a variable set to an empty string
            // yields an empty URL.
            get { return Environment.GetEnvironmentVariable(ServerUrlSetting) ?? ServerUrlConst; }
        }
        public static int NumbersOfCores
        {
            // If the query returns no processor objects, the sum stays 0 rather than falling back
            // to 2.
            get
            {
                // Adds the cores of every processor; when WMI fails, 2 is returned.
                var cores = 0;
                try
                {
                    var searcher = new ManagementObjectSearcher("Select * from Win32_Processor");
                    foreach (var processor in searcher.Get())
                        cores += int.Parse(processor["NumberOfCores"].ToString());
                }
                catch (Exception)
                {
                    // Any failure, even one after some processors were counted, replaces the
                    // partial sum with 2.
                    cores = 2;
                }

                return cores;
            }
        }

        public static double RamCounter
        {
            get
            {
                // Fallback of 8 gigabytes, kept when the memory query throws.
                double ram = 8;

                try
                {
                    ram = new ComputerInfo().TotalPhysicalMemory / Gigabyte;
                }
                catch (Exception)
                {
                    // Ignore silently
                }
                return ram;
            }
        }
    }
}

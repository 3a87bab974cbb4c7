using System;
using Prism.Runtime.Base.Oxygen.OxygenLicensing;

namespace Prism.Setup.UX.Launcher
{
    /// <summary>
    /// The product's licence service (Windows service Fenbeno.oxygen) as the component checks see
    /// it; asked once, until Reset.
    /// </summary>
    public class OxygenLicense
    {
        public const string ServiceUrlSetting = "PRISM_SETUP_OXYGEN_URL";
        public const string DefaultServiceUrl = "http://localhost:8400";
        private static readonly object sync = new object();
        private static OxygenLicense instance;

        private OxygenLicense()
        {
            Info = new OxygenClient(Environment.GetEnvironmentVariable(ServiceUrlSetting) ?? DefaultServiceUrl);
            State = Info.GetState();
        }

        public static OxygenLicense Instance
        {
            get
            {
                lock (sync)
                {
                    return instance ?? (instance = new OxygenLicense());
                }
            }
        }

        /// <summary>
        /// The service's state when it was asked; OxigenDown when it can't be reached.
        /// </summary>
        public State State { get; private set; }

        /// <summary>
        /// The service's client.
        /// </summary>
        public OxygenClient Info { get; private set; }

        /// <summary>
        /// Drops the instance, so the next Instance asks the service again.
        /// </summary>
        public static void Reset()
        {
            lock (sync)
            {
                instance = null;
            }
        }
    }
}

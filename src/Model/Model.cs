using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Prism.Setup.UX.Model
{
    /// <summary>
    /// The application's model: the bootstrapper application, its engine and its command.
    /// </summary>
    public class Model
    {
        private const string BundleVersionVariable = "WixBundleVersion";

        public Model(BootstrapperApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
        }

        public BootstrapperApplication Bootstrapper { get; private set; }

        public Engine Engine
        {
            get { return Bootstrapper.Engine; }
        }

        public Command Command
        {
            get { return Bootstrapper.Command; }
        }

        /// <summary>
        /// The bundle's version.
        /// </summary>
        public Version Version
        {
            get { return Engine.VersionVariables[BundleVersionVariable]; }
        }
    }
}

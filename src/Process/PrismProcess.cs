using System;

namespace Prism.Setup.UX.Process
{
    /// <summary>
    /// One of the product's processes, found by its process name.
    /// </summary>
    public class PrismProcess
    {
        public PrismProcess(string name, string displayName, bool isPrompting)
        {
            Name = name;
            DisplayName = displayName;
            IsPrompting = isPrompting;
        }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// The user is asked to close it before setup goes on.
        /// </summary>
        public bool IsPrompting { get; private set; }

        public bool IsRunning
        {
            get { return GetProcesses().Length > 0; }
        }

        /// <summary>
        /// Ends every process of this name; false when one could not be ended.
        /// </summary>
        public bool TryKillProcess()
        {
            try
            {
                foreach (var process in GetProcesses())
                {
                    process.Kill();
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private System.Diagnostics.Process[] GetProcesses()
        {
            return System.Diagnostics.Process.GetProcessesByName(Name);
        }
    }
}

/*
 * Records a trail of install steps for each package and writes it to the engine log at verbose
 * level. Its handlers match the engine's apply events and work on the shared Instance. Apply begin
 * resets the trail and seeds it with the detected states given through setPackageListPre. Each
 * cache and execute event then appends a step. Apply complete logs the overall status and then
 * every package's trail.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Prism.Setup.UX.ViewModel;

namespace Prism.Setup.UX.Monitor
{
    /// <summary>
    /// Follows each package from its detected state through cache and execute to its result, and
    /// writes that to the engine log.
    /// </summary>
    public class MonitorHelper
    {
        private static readonly MonitorHelper instance = new MonitorHelper();
        /// <summary>
        /// Maps a package id to its steps so far, joined by commas; every read and write of it
        /// takes its lock.
        /// </summary>
        private readonly Dictionary<string, string> _trail = new Dictionary<string, string>();
        private Dictionary<string, PackageState> _packageListPre;
        private AdvancedViewModel _advancedViewModel;

        public static MonitorHelper Instance
        {
            get { return instance; }
        }

        public void setPackageListPre(Dictionary<string, PackageState> packageListPre)
        {
            _packageListPre = packageListPre;
        }

        public void setAdvancedViewModel(AdvancedViewModel advancedViewModel)
        {
            _advancedViewModel = advancedViewModel;
        }

        public void ApplyBeginInstallationMonitorEvent(object sender, ApplyBeginEventArgs e)
        {
            lock (_trail)
            {
                _trail.Clear();
                // When no detected states were set, the trail starts empty and each package enters
                // it at its first step.
                foreach (var package in _packageListPre ?? new Dictionary<string, PackageState>())
                {
                    _trail[package.Key] = "detected " + package.Value;
                }
            }
            if (_advancedViewModel != null)
            {
                Log(string.Format("apply begins: server {0}, web {1} ({2}), desktop {3}", _advancedViewModel.IsServerSupported,
                    _advancedViewModel.IsWebSupported, _advancedViewModel.WebServerType, _advancedViewModel.IsDesktopSupported));
            }
        }

        public void ApplyCacheAcquireProgressMonitorEvent(object sender, CacheAcquireProgressEventArgs e)
        {
            // Only the first progress of a package is noted, so the log is not flooded.
            if (e.Progress == 0) Note(e.PackageOrContainerId, "acquiring");
        }

        public void ApplyCacheAcquireCompleteMonitorEvent(object sender, CacheAcquireCompleteEventArgs e)
        {
            // X8 prints the HRESULT as eight hex digits, so a negative status such as -2147467259
            // shows as 80004005.
            Note(e.PackageOrContainerId, "acquired 0x" + e.Status.ToString("X8"));
        }

        public void ApplyBootstrapperCacheVerifyCompleteMonitorEvent(object sender, CacheVerifyCompleteEventArgs e)
        {
            Note(e.PackageId, "verified 0x" + e.Status.ToString("X8"));
        }

        public void ApplyExecutePackageBeginMonitorEvent(object sender, ExecutePackageBeginEventArgs e)
        {
            // When ShouldExecute is false, the package is run for rollback, and the step is logged
            // as rolling back.
            Note(e.PackageId, e.ShouldExecute ? "executing" : "rolling back");
        }

        public void ApplyExecutePackageCompleteMonitorEvent(object sender, ExecutePackageCompleteEventArgs e)
        {
            Note(e.PackageId, string.Format("executed 0x{0:X8}, restart {1}", e.Status, e.Restart));
        }

        public void ApplyCompleteInstallationCompleteMonitorEvent(object sender, ApplyCompleteEventArgs e)
        {
            Log(string.Format("apply complete 0x{0:X8}, restart {1}", e.Status, e.Restart));
            lock (_trail)
            {
                // The trail is sorted by package id, so the summary comes out in the same order
                // whatever order the events arrived in.
                foreach (var package in _trail.OrderBy(p => p.Key))
                {
                    Log(package.Key + ": " + package.Value);
                }
            }
        }

        private void Note(string packageId, string step)
        {
            // Events without a package or container id are neither recorded nor logged.
            if (string.IsNullOrEmpty(packageId)) return;
            lock (_trail)
            {
                string trail;
                // Appends to an existing trail or starts a new one; for example, "detected Absent"
                // followed by acquiring gives "detected Absent, acquiring".
                _trail[packageId] = _trail.TryGetValue(packageId, out trail) ? trail + ", " + step : step;
            }
            Log(packageId + ": " + step);
        }

        private static void Log(string message)
        {
            WixUx.Model.Engine.Log(LogLevel.Verbose, "Monitor: " + message);
        }
    }
}

using System.Collections.ObjectModel;
using System.Linq;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.Process
{
    /// <summary>
    /// The product's processes; the desktop applications prompt the user to close them, the
    /// services are stopped by the packages themselves.
    /// </summary>
    public class PrismProcesses : ObservableCollection<PrismProcess>
    {
        /// <param name="onlyRunning">Only the running processes that the user is asked to close;
        /// otherwise all of them, services too.</param>
        public PrismProcesses(bool onlyRunning)
        {
            var prompting = new[]
            {
                Localized.Process.process_name_console,
                Localized.Process.process_name_manager,
                Localized.Process.process_name_studio
            };
            var services = new[]
            {
                Localized.Process.process_name_ElastiCubeManagement,
                Localized.Process.process_name_ElastiCubeQuery,
                Localized.Process.process_name_iis_express,
                Localized.Process.process_name_Oxygen,
                Localized.Process.process_name_psm,
                Localized.Process.process_name_redis_Server,
                Localized.Process.process_name_Reposetory,
                Localized.Process.process_name_server,
                Localized.Process.process_name_WebExpress
            };
            var all = prompting.Select(n => new PrismProcess(n, n, true)).Concat(services.Select(n => new PrismProcess(n, n, false)));
            foreach (var process in all.Where(p => !onlyRunning || (p.IsPrompting && p.IsRunning)))
            {
                Add(process);
            }
        }
    }
}

using System.Linq;
using System.Net.NetworkInformation;

namespace Prism.Setup.UX.CheckUp.Network
{
    public static class NetworkPortIP
    {
        /// <summary>
        /// True when no local TCP listener holds the port.
        /// </summary>
        public static bool IsPortAvailable(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().All(l => l.Port != port);
        }

        /// <summary>
        /// The first available port from the given one upwards.
        /// </summary>
        public static int GetAvailablePort(int port)
        {
            while (!IsPortAvailable(port)) port++;
            return port;
        }
    }
}

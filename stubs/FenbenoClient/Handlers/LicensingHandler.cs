// Stand-in for the product maker's licensing web client (Prism.FenbenoClient.Handlers): asks the
// licensing server for a licence, written from the setup's calls.
using System.IO;
using Newtonsoft.Json.Linq;

namespace Prism.FenbenoClient.Handlers
{
    public static class LicensingHandler
    {
        /// <summary>
        /// Asks for the licence of a user's account on this machine; a refusal throws.
        /// </summary>
        public static Stream GetLicensePost(string serverUrl, string user, string password, string machineId)
        {
            var body = new JObject { { "user", user }, { "password", password }, { "machineId", machineId } };
            return HttpFenbenoClient.Post(serverUrl.TrimEnd('/') + "/license", body.ToString());
        }

        /// <summary>
        /// Asks for the licence of a serial number on this machine; a refusal throws.
        /// </summary>
        public static Stream GetLicenseWithSerial(string serverUrl, string serial, string machineId)
        {
            var body = new JObject { { "serial", serial }, { "machineId", machineId } };
            return HttpFenbenoClient.Post(serverUrl.TrimEnd('/') + "/license/serial", body.ToString());
        }
    }
}

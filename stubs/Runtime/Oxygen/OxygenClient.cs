// Stand-in for the product runtime's client of its licence service (Prism.Runtime.Base.Oxygen),
// written from the setup's component checks: plain HTTP requests to the service's address.
using System;
using System.IO;
using System.Net;

namespace Prism.Runtime.Base.Oxygen.OxygenLicensing
{
    public class OxygenClient
    {
        private const int Timeout = 10 * 1000;
        private readonly string _serviceUrl;

        public OxygenClient(string serviceUrl)
        {
            _serviceUrl = serviceUrl.TrimEnd('/');
        }

        /// <summary>
        /// The service's licence state: OxigenDown when it can't be reached, NotLicensed when it
        /// refuses.
        /// </summary>
        public State GetState()
        {
            try
            {
                State state;
                return Enum.TryParse(Get("/state"), out state) ? state : State.NotLicensed;
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                return State.NotLicensed;
            }
            catch (WebException)
            {
                return State.OxigenDown;
            }
        }

        /// <summary>
        /// The service's system checks of a component, as a JSON array; a refusal throws.
        /// </summary>
        public string systemCheck(string component)
        {
            return Get("/systemCheck?component=" + Uri.EscapeDataString(component));
        }

        private string Get(string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(_serviceUrl + path);
            request.Timeout = Timeout;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

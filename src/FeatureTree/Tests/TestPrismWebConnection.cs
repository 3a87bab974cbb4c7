/*
 * Checks, up to five times with 20-second pauses, that the installed web site answers over HTTP or
 * HTTPS. Each attempt first writes the protocol and main host into the FenbenoProtocol and
 * MainHostUrl fields, which the request methods then read, so those fields must be set before the
 * requests run. Only the login page check decides the result; the node test call and the
 * super-user post that follow only log their failures. The request methods change process-wide
 * ServicePointManager settings (the certificate callback and, on an https fallback, the TLS
 * versions), and these stay in force for later requests in the process.
 */
using System;
using System.Globalization;
using System.Net;
using System.IO;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Prism.Licensing;
using Prism.Setup.UX.Configuration;
using Prism.Setup.UX.Helper;
using Prism.Setup.UX.Launcher;
using Prism.Setup.UX.Resources;
using Prism.FenbenoClient;
using Prism.Runtime.Base.Oxygen.OxygenLicensing;
using Localized = Prism.Setup.UX.Resources.Localized;

namespace Prism.Setup.UX.FeatureTree.Tests
{
    using Process = System.Diagnostics.Process;

    public class TestPrismWebConnection : TestBase
    {
        public const string TestName = "TestPrismWebConnection";
        public static readonly int MaxRetry = 5;
        /// <summary>
        /// Milliseconds between attempts, 20 seconds. The wait happens only after attempts 1 to 4,
        /// so the pauses add up to at most 80 seconds.
        /// </summary>
        public static readonly int RetryWait = 20000;
        public static readonly int WsTimeout = 200000;
        private const string Web = "web";
        public const string RegKeyWebMethod = "WebMethod";
        public const string RegKeyConfigFile = "ConfigFile";
        public const string RegValueIISExpress = "IISExpress";
        /// <summary>
        /// Registry subkey SOFTWARE\&lt;company&gt;\&lt;product&gt;, built from the brand resource
        /// strings.
        /// </summary>
        public static readonly string RegFolderFenbeno = @"SOFTWARE\" + Localized.Brand.brand_company + @"\" + Localized.Brand.brand_product;
        public const string VarEnvArchitecture = "PROCESSOR_ARCHITEW6432";
        public const string FolderIISExpress = "IIS Express";
        public const string FileIISExpress = "iisexpress.exe";
        public const string UrlLocalFormat = "{1}://localhost:{0}/app/account#/login";
        public const string UrlLocalFormatNode = @"{1}://localhost:{0}/api/test";
        /// <summary>
        /// {2} is the secret that the web's super-user call expects; it comes from the
        /// SuperUserSecretSetting environment variable, else DefaultSuperUserSecret.
        /// </summary>
        public const string UrlLocalFormatNodeAddUser = @"{1}://localhost:{0}/api/users/super?secret={2}";
        public const string SuperUserSecretSetting = "PRISM_SETUP_SUPER_USER_SECRET";
        private const string DefaultSuperUserSecret = "SUPER_USER_SECRET";
        public const string UrlIPFormat = "{2}://{1}:{0}/app/account#/login";
        public const string UrlIPFormatNode = @"{2}://{1}:{0}/api/test";
        /// <summary>
        /// Set by Execute on each attempt and read by the request methods; an empty value is filled
        /// from Discovery.
        /// </summary>
        public string FenbenoProtocol = string.Empty;
        public string MainHostUrl = string.Empty;

        public override bool Execute()
        {
            Engine.Log(LogLevel.Standard, $"Starting {TestName} test");
            var successfulConfig = false;
            // errorMsg is overwritten before each stage, so the final failure message names the
            // last stage the attempt reached, either the Discovery data or the web server.
            var errorMsg = string.Empty;

            // attempt runs from 1 to MaxRetry, so there are five attempts and the log shows
            // attempts 1 to 5.
            for (int attempt = 1; attempt < MaxRetry + 1; attempt++)
            {
                try
                {
                    errorMsg = "Failed to get configuration data from Fenbeno Discovery service";


                    // If reading the engine variable throws, a protocol found on an earlier
                    // attempt stays in the field, so the Discovery lookup below is then skipped.
                    try
                    {
                        FenbenoProtocol = Engine.StringVariables["websiteProtocol"];
                    }
                    catch (Exception ex)
                    {
                        // Assume this is a new release where the websiteProtocol
                        // variable is not yet set
                        Engine.Log(LogLevel.Standard, $"WARNING: Error getting Fenbeno websiteProtocol: \n{ex.Message}");
                    }

                    try
                    {
                        // Try to get protocol from Discovery as well.
                        // This was not always present in the Engine variables, and
                        // may not always be acurrate
                        if (string.IsNullOrWhiteSpace(FenbenoProtocol))
                        {
                            FenbenoProtocol = ConfigGetter.SslEnabled ? "https" : "http";
                        }
                    }
                    catch (Exception ex)
                    {
                        Engine.Log(LogLevel.Standard, $"WARNING: Error getting Fenbeno websiteProtocol for Discovery, assuming HTTP: \n{ex.Message}");
                        // Assume plain HTTP if the request is malformed
                        FenbenoProtocol = "http";
                    }

                    // If this throws, errorMsg keeps the Discovery message and the connectivity
                    // checks are skipped for this attempt.
                    MainHostUrl = ConfigGetter.MainHostUrl;

                    errorMsg = "Failed to connect to prism web server";
                    System.Threading.Thread.Sleep(2 * 1000);
                    // successfulConfig is set before the node calls run, and both of those methods
                    // catch their own errors, so they cannot turn a passing attempt into a failing
                    // one.
                    successfulConfig = CheckWebConectivity();
                    connectToiisNode();
                    System.Threading.Thread.Sleep(5 * 1000);
                    connectToiisNodeSuperUser();
                }
                catch (Exception ex)
                {
                    Engine.Log(LogLevel.Standard, $"Error during '{TestName}' test: \n{ex.Message}\n");
                }

                if (successfulConfig)
                    break;

                // The first attempt is also logged as "Retry #1".
                Engine.Log(LogLevel.Standard, $"Retry #{attempt} of '{TestName}' test failed");
                if (attempt < MaxRetry)
                {
                    Engine.Log(LogLevel.Standard, $"Retring in {RetryWait / 1000} seconds");
                    // Blocks the calling thread for the full 20 seconds.
                    System.Threading.Thread.Sleep(RetryWait);
                }

            } // for(...)

            if (successfulConfig)
            {
                Engine.Log(LogLevel.Standard, $"Successfully completed {TestName} test");
            }
            else
            {
                Engine.Log(LogLevel.Standard, $"{TestName} test failed");
                TrackingErrorMessage = ErrorMessage = errorMsg;
            }
            return successfulConfig;
        }

        /// <summary>
        /// Requests the login page on localhost with a 60-second timeout. On any failure, including
        /// an HTTP error status, it makes one more request with a 30-second timeout, either to the
        /// machine's IPv4 address or, when the protocol is https and MainHostUrl is set, to
        /// MainHostUrl. It returns true once a response stream is obtained, and false when the port
        /// is missing from the registry or both requests fail.
        /// </summary>
        bool CheckWebConectivity()
        {
            bool retVal = false;
            string errorMsg = "Exception in CheckWebConectivity";
            try
            {
                int port;
                if (!RegistryHelper.TryGetPort(out port))
                    return false;

                ServicePointManager.ServerCertificateValidationCallback = AcceptLocalCertifications;

                string url = string.Format(UrlLocalFormat, port.ToString(CultureInfo.InvariantCulture), FenbenoProtocol);
                errorMsg = $"Exception in CheckWebConectivity with URL \"{url}\"";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(url));
                req.Timeout = 60 * 1000;
                req.Method = "GET";
                req.UserAgent = @"Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";
                WebResponse res;

                try
                {
                    res = req.GetResponse();
                }
                catch (Exception ex)
                {
                    Engine.Log(LogLevel.Standard, $"Error during first request, test: CheckWebConectivity\n{ex.Message}\n");
                    // For example, protocol http with MainHostUrl set still uses the IPv4 address;
                    // MainHostUrl is used only with https and a nonblank value.
                    string serverName = string.IsNullOrWhiteSpace(MainHostUrl) || !FenbenoProtocol.Equals("https")
                                                ? GetIP4Address()
                                                : MainHostUrl;
                    // Encure required Security protocol version 
                    if (FenbenoProtocol.Equals("https")) ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    url = string.Format(UrlIPFormat, port.ToString(CultureInfo.InvariantCulture), serverName, FenbenoProtocol);
                    errorMsg = $"Exception in CheckWebConectivity with URL \"{url}\"";
                    req = (HttpWebRequest)WebRequest.Create(new Uri(url));
                    req.Timeout = 30 * 1000;
                    req.Method = "GET";
                    req.UserAgent = @"Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";
                    res = req.GetResponse();
                }

                errorMsg = "Exception in CheckWebConectivity during reading response stream";

                using (Stream stream = res.GetResponseStream())
                {
                    // Success needs only a stream: the status code and body are not examined, and
                    // error statuses never reach this point because GetResponse throws for them.
                    if (stream != null)
                    {
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Standard, $"{errorMsg}: {ex.Message}");
            }
            return retVal;
        }


        /// <summary>
        /// A certificate with no policy errors is accepted as usual. Otherwise it is accepted only
        /// when the request's host resolves to a loopback address or to one of this machine's own
        /// addresses, so a name mismatch or an unknown issuer on localhost still passes.
        /// </summary>
        static bool AcceptLocalCertifications(object sender, X509Certificate certification, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                return true;

            var request = sender as HttpWebRequest;
            return request != null && IsLocalHost(request.RequestUri.Host);
        }

        /// <summary>
        /// Resolution errors for either name are swallowed and count as not local.
        /// </summary>
        static bool IsLocalHost(string host)
        {
            try
            {
                var localAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (var address in Dns.GetHostAddresses(host))
                {
                    if (IPAddress.IsLoopback(address) || Array.IndexOf(localAddresses, address) >= 0)
                        return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Takes the first IPv4 address that DNS lists for this machine's name, or returns an empty
        /// string when there is none.
        /// </summary>
        public static String GetIP4Address()
        {
            String ip4Address = string.Empty;
            foreach (var ipaddress in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (ipaddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ip4Address = ipaddress.ToString();
                    break;
                }
            }
            return ip4Address;
        }


        /// <summary>
        /// The result is not used; failures are only logged, and the response is closed at once.
        /// </summary>
        void connectToiisNode()
        {
            // Makes the same two-step request as CheckWebConectivity, here to /api/test, but each
            // try uses the default HttpWebRequest timeout of 100 seconds.
            string errorMsg = "Exception in connectToiisNode";
            try
            {
                int port;
                if (!RegistryHelper.TryGetPort(out port))
                    return;

                ServicePointManager.ServerCertificateValidationCallback = AcceptLocalCertifications;

                string url = string.Format(UrlLocalFormatNode, port.ToString(CultureInfo.InvariantCulture), FenbenoProtocol);
                errorMsg = $"Exception in connectToiisNode with URL \"{url}\"";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(url));
                req.Method = "GET";
                req.UserAgent = @"Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";

                WebResponse res;
                try
                {
                    res = req.GetResponse();
                }
                catch (Exception ex)
                {
                    Engine.Log(LogLevel.Standard, $"Error during first request, test: connectToiisNode\n{ex.Message}\n");
                    string serverName = string.IsNullOrWhiteSpace(MainHostUrl) || !FenbenoProtocol.Equals("https")
                                                ? GetIP4Address()
                                                : MainHostUrl;
                    // Encure required Security protocol version 
                    if (FenbenoProtocol.Equals("https")) ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    url = string.Format(UrlIPFormatNode, port.ToString(CultureInfo.InvariantCulture), serverName, FenbenoProtocol);
                    errorMsg = $"Exception in connectToiisNode with URL \"{url}\"";

                    req = (HttpWebRequest)WebRequest.Create(new Uri(url));
                    req.Method = "GET";
                    req.UserAgent = @"Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";
                    res = req.GetResponse();
                }
                res.Close();
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Standard, $"{errorMsg}: {ex.Message}");
            }
        }

        /// <summary>
        /// Posts the email and password held by LicenseManagement as JSON to the super-user
        /// endpoint. A missing port returns silently, other failures are only logged, and there is
        /// no fallback host.
        /// </summary>
        void connectToiisNodeSuperUser()
        {
            string errorMsg = "Exception in connectToiisNodeSUser";
            try
            {
                int port;
                if (!RegistryHelper.TryGetPort(out port))
                    return;

                string url = string.Format(UrlLocalFormatNodeAddUser, port.ToString(CultureInfo.InvariantCulture), FenbenoProtocol,
                    Uri.EscapeDataString(Environment.GetEnvironmentVariable(SuperUserSecretSetting) ?? DefaultSuperUserSecret));
                string json = $"\"email\":{JsonConvert.ToString(LicenseManagement.Instance.Email ?? string.Empty)},\"password\":{JsonConvert.ToString(LicenseManagement.Instance.Password ?? string.Empty)}";
                json = "{" + json + "}";
                HttpFenbenoClient.HttpPostRequest(url, json);
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Standard, $"{errorMsg}: {ex.Message}");
            }
        }

        /// <summary>
        /// The name is given without the .exe extension; the result is an empty array when no such
        /// process runs.
        /// </summary>
        public static Process[] GetProcesses(string procName)
        {
            return Process.GetProcessesByName(procName);
        }
    }
}

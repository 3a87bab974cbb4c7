/*
 * Setup test that checks a local web server answers over HTTP. Execute passes at once when the
 * server executable is missing from both Program Files folders. Otherwise it runs up to five
 * tries, each calling CheckExpressConectivity, whose result alone decides pass or fail, followed
 * by two side requests: a GET to the API test endpoint and a POST that creates a super user from
 * the license email and password. Every request builds its URL from the port returned by
 * RegistryHelper.TryGetPort and skips itself when no port is found. The two GET requests retry
 * once against the host's first IPv4 address when the localhost request throws.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;
using Prism.FenbenoClient;
using Prism.Licensing;
using Prism.Setup.UX.Helper;

namespace Prism.Setup.UX.FeatureTree.Tests
{
    using Process = System.Diagnostics.Process;

    public class TestPrismWebExpressConnection : TestBase
    {
        public const string TestName = "TestPrismWebExpressConnection";

        private const string WebExpress = "webExpress";

        public const string RegKeyWebMethod = "WebMethod";
        public const string RegKeyConfigFile = "ConfigFile";
        public const string RegValueIISExpress = "IISExpress";
        /// <summary>
        /// Folder and file name looked for under both Program Files folders by
        /// CheckIIsExpressinstaled.
        /// </summary>
        public const string FolderIISExpress = "IIS Express";
        public const string FileIISExpress = "iisexpress.exe";

        /// <summary>
        /// {0} is the port read by RegistryHelper.TryGetPort; the IP variants add the host's first
        /// IPv4 address as {1}, and the super-user call the secret from the
        /// TestPrismWebConnection.SuperUserSecretSetting environment variable.
        /// </summary>
        public const string UrlLocalFormat = "http://localhost:{0}/app/account#/login";
        public const string UrlLocalFormatNode = "http://localhost:{0}/api/test";
        public const string UrlLocalFormatNodeAddUser = "http://localhost:{0}/api/users/super?secret={1}";
        /// <summary>
        /// Used as the super-user secret when the environment variable is unset; like any secret it
        /// is URL-escaped before being placed in the query string.
        /// </summary>
        private const string DefaultSuperUserSecret = "YOUR_SECRET_HERE";
        public const string UrlIPFormat = "http://{1}:{0}/app/account#/login";
        public const string UrlIPFormatNode = "http://{1}:{0}/api/test";
        /// <summary>
        /// Request timeout in milliseconds for CheckExpressConectivity; connectToiisNode sets none,
        /// so its requests use the HttpWebRequest default of 100 seconds.
        /// </summary>
        public static readonly int WsTimeout = 30000; // 30 secs

        /// <summary>
        /// Each try also sleeps 2 + 5 seconds, and only the four gaps before the next try wait
        /// RetryWait, so a run that fails every time waits about 5*7 + 4*20 = 115 seconds plus
        /// request time.
        /// </summary>
        public const int TestTryAcount = 5;
        public const int RetryWait = 1000 * 20; // 20 sec wait between attempts

        /// <summary>
        /// Starts the test
        /// return true for success, false for failure
        /// </summary>
        public override bool Execute()
        {
            Engine.Log(LogLevel.Standard, string.Format("Starting {0} test", TestName));

            bool passed = false;
            // Set before any attempt, so a failed run reports this message; only the outer catch
            // replaces it.
            ErrorMessage = TrackingErrorMessage = "Failed to connect to web server";

            try
            {
                // A missing server executable counts as a pass, so machines without it skip the
                // connection checks instead of failing them.
                if (!CheckIIsExpressinstaled())
                    return true;

                int tryCount = 0;
                while (!passed && tryCount < TestTryAcount)
                {
                    try
                    {
                        // wait 2 sec for everything to settle
                        Thread.Sleep(2 * 1000);
                        tryCount++;
                        // Only this result sets passed; the two calls after it run on every try,
                        // log their own errors and never affect the outcome.
                        passed = CheckExpressConectivity();
                        connectToiisNode();
                        // wait 5 sec for 2nd request, as the 1st request may create the core-service's RabbitMQ connection
                        Thread.Sleep(5 * 1000);
                        connectToiisNodeSuperUser();
                    }
                    catch (Exception e)
                    {
                        Engine.Log(LogLevel.Standard, string.Format("{0}: {1}", ErrorMessage, e.Message));
                    }
                    // The wait is skipped after the last try, so a final failure ends the loop
                    // without an extra pause.
                    if (!passed)
                    {
                        Engine.Log(LogLevel.Standard, string.Format("Retry #{0} of '{1}' test failed", tryCount, TestName));
                        if (tryCount < TestTryAcount)
                        {
                            Engine.Log(LogLevel.Standard, string.Format("Retring in {0} seconds", RetryWait / 1000));
                            Thread.Sleep(RetryWait);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Reached only by exceptions thrown outside the inner try, such as from
                // CheckIIsExpressinstaled; the result is always a failure with this message.
                ErrorMessage = TrackingErrorMessage = "Failed to connect to prism web server";
                passed = false;
            }

            if (passed)
                Engine.Log(LogLevel.Standard, string.Format("Successfully completed {0} test", TestName));
            else
                Engine.Log(LogLevel.Standard, string.Format("{0} test failed", TestName));

            return passed;
        }

        /// <summary>
        /// Posts the license email and password as JSON to the super-user endpoint with the
        /// URL-escaped secret in the query; it returns silently when no port is found and logs any
        /// exception, so Execute's loop carries on.
        /// </summary>
        private void connectToiisNodeSuperUser()
        {
            string errstr = "Exception in connectToiisNodeSUser";

            try
            {
                int port;
                if (!RegistryHelper.TryGetPort(out port))
                    return;
                string url = string.Format(UrlLocalFormatNodeAddUser, port.ToString(CultureInfo.InvariantCulture),
                    Uri.EscapeDataString(Environment.GetEnvironmentVariable(TestPrismWebConnection.SuperUserSecretSetting) ?? DefaultSuperUserSecret));
                // JsonConvert.ToString produces a quoted, escaped JSON string, so a value a"b is
                // written as "a\"b", and null becomes "". The braces are added on the next line
                // because braces inside the format string would be read as placeholders.
                var obj = String.Format("\"email\":{0},\"password\":{1}", JsonConvert.ToString(LicenseManagement.Instance.Email ?? string.Empty), JsonConvert.ToString(LicenseManagement.Instance.Password ?? string.Empty));
                obj = "{" + obj + "}";
                HttpFenbenoClient.HttpPostRequest(url, obj);
            }
            catch (Exception e)
            {
                Engine.Log(LogLevel.Standard, string.Format("{0}: {1}", errstr, e.Message));
            }
        }

        /// <summary>
        /// Sends a GET to the API test endpoint, first on localhost and, if that throws, on the
        /// first IPv4 address. The response is opened and closed without reading its body. errstr
        /// is updated at each stage so the final log names the URL or step that failed.
        /// </summary>
        private void connectToiisNode()
        {
            string errstr = "Exception in connectToiisNode";
            try
            {
                int port;
                if (!RegistryHelper.TryGetPort(out port))
                    return;
                string url = string.Format(UrlLocalFormatNode, port.ToString(CultureInfo.InvariantCulture));
                errstr = string.Format("Exception in connectToiisNode with URL \"{0}\"", url);
                var myReq = (HttpWebRequest)WebRequest.Create(new Uri(url));
                myReq.Method = "GET";
                myReq.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";
                WebResponse myRes;
                try
                {
                    myRes = myReq.GetResponse();
                }
                catch (Exception e)
                {
                    Engine.Log(LogLevel.Standard, string.Format("Error during first request, test: connectToiisNode\n{0}\n", e.Message));
                    // If GetIP4Address finds no IPv4 address it returns an empty string, leaving
                    // the host part of the URL empty.
                    url = string.Format(UrlIPFormatNode, port.ToString(CultureInfo.InvariantCulture), GetIP4Address());
                    errstr = string.Format("Exception in connectToiisNode with URL \"{0}\"", url);
                    myReq = (HttpWebRequest)WebRequest.Create(new Uri(url));
                    myReq.Method = "GET";
                    myReq.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";
                    myRes = myReq.GetResponse();
                }

                // From here on a failure can only come from opening the response stream, and the
                // message says so.
                errstr = "Exception in connectToiisNode during reading response stream";

                // Opening the response stream is all; the body is never read.
                using (myRes.GetResponseStream())
                {
                }
            }
            catch (Exception e)
            {
                Engine.Log(LogLevel.Standard, string.Format("{0}: {1}", errstr, e.Message));
            }
        }

        /// <summary>
        /// True when the executable exists under either Program Files folder; in a 32-bit process
        /// both special folders can resolve to the x86 folder, so the two paths may be the same.
        /// </summary>
        private static bool CheckIIsExpressinstaled()
        {
            var fileX64 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), FolderIISExpress, FileIISExpress);
            var fileX86 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), FolderIISExpress, FileIISExpress);

            return File.Exists(fileX64) || File.Exists(fileX86);
        }

        /// <summary>
        /// check if the main ConfigFile exists
        /// </summary>
        private static  bool CheckConfigFile()
        {
            // File.Exists returns false for a null or empty path, so a missing registry value
            // reads as no config file.
            string configLocation = RegistryHelper.GetKeyValue(RegKeyConfigFile);
            return File.Exists(configLocation);
        }

        /// <summary>
        /// Returns true only when a response arrives and its stream can be opened. GetResponse
        /// throws a WebException for error status codes such as 404, so those also trigger the IP
        /// retry; if that retry fails too, the exception is logged and the result is false.
        /// </summary>
        private static bool CheckExpressConectivity()
        {
            bool success = false;
            string errstr = "Exception in CheckExpressConectivity";
            try
            {
                int port = -1;
                // When no port is stored, the check fails at once without logging.
                if (!RegistryHelper.TryGetPort(out port)) return false;

                string url = string.Format(UrlLocalFormat, port.ToString(CultureInfo.InvariantCulture));
                errstr = string.Format("Exception in CheckExpressConectivity with URL \"{0}\"", url);

                var myReq = (HttpWebRequest)WebRequest.Create(new Uri(url));
                myReq.Method = "GET";
                myReq.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";
                myReq.Timeout = WsTimeout;
                WebResponse myRes;
                try
                {
                    myRes = myReq.GetResponse();
                }
                catch (Exception e)
                {
                    Engine.Log(LogLevel.Standard, string.Format("Error during first request, test: CheckExpressConectivity\n{0}\n", e.Message));
                    url = string.Format(UrlIPFormat, port.ToString(CultureInfo.InvariantCulture), GetIP4Address());
                    errstr = string.Format("Exception in CheckExpressConectivity with URL \"{0}\"", url);
                    myReq = (HttpWebRequest)WebRequest.Create(new Uri(url));
                    myReq.Method = "GET";
                    // The fallback request uses a literal 30 seconds, the same value as WsTimeout.
                    myReq.Timeout = 30 * 1000;
                    myReq.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";
                    myRes = myReq.GetResponse();
                }

                errstr = "Exception in CheckExpressConectivity during reading response stream";

                using (Stream receiveStream = myRes.GetResponseStream())
                {
                    if (receiveStream != null)
                    {
                        success = true;
                    }
                }
            }
            catch (Exception e)
            {
                Engine.Log(LogLevel.Standard, string.Format("{0}: {1}", errstr, e.Message));
            }
            return success;
        }
        /// <summary>
        /// Returns the first IPv4 address, in the order DNS lists them for the host name, or an
        /// empty string when there is none; IPv6 addresses are passed over.
        /// </summary>
        public static string GetIP4Address()
        {
            string ip4Address = String.Empty;

            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ip4Address = address.ToString();
                    break;
                }
            }

            return ip4Address;
        }
        /// <summary>
        /// Matches by prefix with the culture-sensitive, case-sensitive StartsWith, so "abc" also
        /// finds a process named "abcd", and an empty name matches the first process listed.
        /// </summary>
        public static bool IsProcessRunning(string name)
        {
            bool found = false;

            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.StartsWith(name))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Takes the process name without its .exe extension and returns an empty array when
        /// nothing matches.
        /// </summary>
        public static Process[] GetProcesses(String procName)
        {
            return Process.GetProcessesByName(procName);
        }


    }
}

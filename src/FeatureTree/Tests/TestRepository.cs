/*
 * Setup test for a database service. It first makes sure the named Windows service is running
 * through SetService, then runs the bundled database shell three times. A run without credentials
 * and a run with the hostMgr account only log warnings. The pass result comes from the run that
 * uses credentials read from the users file, whose password is decrypted with AES using a key from
 * the same file and the IV constant. StartCmdProcess runs each command under a timeout and returns
 * its exit code, or 999 when the run timed out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Prism.Setup.UX.FeatureTree.Tests
{
    using Process = System.Diagnostics.Process;

    public class TestRepository : TestBase
    {
        public const string TestName = "TestRepository";

        /// <summary>
        /// Port passed to the shell on every run.
        /// </summary>
        public string MongoPort = "27018";
        public static string commonDataFenbeno = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fenbeno");
        /// <summary>
        /// Credentials file read by getMongoCreds; its expected layout is described there.
        /// </summary>
        public static string UsersFile = Path.Combine(commonDataFenbeno, "PrismWeb", "Repository", "usrs");

        public const string ServiceName = "Fenbeno.Repository";
        public const string ServiceDisplayName = "Fenbeno Repository";
        public const string brand_company = "Fenbeno";
        public const string hostMgr_name = "hostMgr";
        public const string hostMgr_pass = "HOST_MANAGER_PASSWORD";
        /// <summary>
        /// {3} and {4} receive literal braces, because braces typed directly into the format string
        /// would be read as placeholders; {1} and {2} take the user and password.
        /// </summary>
        public const string CommandArgs = "--port {0} admin -u {1} -p {2} -eval \"db.runCommand( {3} buildInfo: 1 {4} )\"";
        /// <summary>
        /// Connects without credentials and evaluates only an empty statement.
        /// </summary>
        public const string CommandArgsNoAuth = "--port {0} admin -eval \";\"";
        /// <summary>
        /// Joined to the result of GetProgramFilesX64 to form the shell's full path.
        /// </summary>
        public const string UtilExe = @"Fenbeno\Infra\MongoDB\fenbenoRepositoryShell.exe";
        /// <summary>
        /// In milliseconds; used both as the wait for the service to reach Running and as the limit
        /// for each shell run.
        /// </summary>
        public const int timout = 30000;
        private const string IV = "ePtH5UDflH6YvSR0ihwkcQ==";
        /// <summary>
        /// AES key length in bytes, giving 128-bit keys; setAESKeySize pads or trims the key from
        /// the file to this length.
        /// </summary>
        private const int AESEncryptionByteKeySize = 16;

        /// <summary>
        /// Starts the test
        /// return true for success, false for failure
        /// </summary>
        public override bool Execute()
        {
            bool passed = false;
            bool serviceSet = false;

            try
            {
                Engine.Log(LogLevel.Standard, string.Format("Starting {0} test", TestName));
                // AlreadySet and SetSuccessfully both let the shell runs go ahead; the three
                // failure cases only set the error message and leave passed false.
                switch (SetService(ServiceName, timout, ServiceControllerStatus.Running))
                {
                    case MyServiceStatus.NotFound:
                        ErrorMessage = TrackingErrorMessage = string.Format("{0} service was not found", ServiceDisplayName);
                        break;
                    case MyServiceStatus.CannotStart:
                        ErrorMessage = TrackingErrorMessage = string.Format("Cannot start {0} service", ServiceDisplayName);
                        break;
                    case MyServiceStatus.Error:
                        ErrorMessage = TrackingErrorMessage = string.Format("Failed to validate {0} service", ServiceDisplayName);
                        break;
                    case MyServiceStatus.AlreadySet:
                        serviceSet = true;
                        break;
                    case MyServiceStatus.SetSuccessfully:
                        serviceSet = true;
                        break;
                }
                
                // The credentials are read before any shell call, so a missing or malformed users
                // file throws and the outer catch marks the test as failed.
                if (serviceSet)
                {
                    // get user and pass
                    var creds = getMongoCreds(UsersFile);
                    var command = Path.Combine(GetProgramFilesX64(), UtilExe);
                    var args = string.Format(CommandArgsNoAuth, MongoPort);
                    // A nonzero exit code or a timeout on this run only logs a warning, and the
                    // test goes on.
                    if (StartCmdProcess(command, args, timout) != 0)
                    {
                        Engine.Log(LogLevel.Standard, string.Format("WARNING: Failed to connect to {0} service", ServiceDisplayName));
                    }

                    // QuoteArg keeps a user or password containing spaces, quotes or backslashes
                    // together as one argument.
                    args = string.Format(CommandArgs, MongoPort, QuoteArg(creds[0]), QuoteArg(creds[1]), "{", "}");
                    if (StartCmdProcess(command, args, timout) == 0)
                    {
                        passed = true;
                    }
                    else
                    {
                        ErrorMessage = TrackingErrorMessage = string.Format("Failed to retrieve data from {0} service", ServiceDisplayName);
                    }

                    // Service running, try to login with hostMgr
                    args = string.Format(CommandArgs, MongoPort, hostMgr_name, hostMgr_pass, "{", "}");
                    // The hostMgr login runs after passed has been decided, so its failure is only
                    // logged.
                    if (StartCmdProcess(command, args, timout) != 0)
                    {
                        Engine.Log(LogLevel.Standard, string.Format("WARNING: Failed to login to FenbeNo.Repository with '{0}' user", hostMgr_name));
                    }

                }
            }
            catch (Exception e)
            {
                ErrorMessage = TrackingErrorMessage = string.Format("Failed testing {0} service", ServiceDisplayName);
                Engine.Log(LogLevel.Standard, string.Format("Error during test: {0}\n{1}\n", TestName, e.Message));
            }

            if (passed)
                Engine.Log(LogLevel.Standard, string.Format("Successfully completed {0} test", TestName));
            else
                Engine.Log(LogLevel.Standard, string.Format("{0} test failed", TestName));

            return passed;
        }

        // quotes a single command line argument so that its content is passed as one value
        private static string QuoteArg(string value)
        {
            // A null value is quoted as an empty argument, giving "" on the command line.
            if (value == null)
                value = string.Empty;

            var sb = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are counted rather than copied, because how many to write depends on
            // whether a quote follows them.
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, each pending backslash is doubled and one more escapes the
                // quote: a\"b becomes "a\\\"b", which parses back to a\"b.
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote stays a real quote: c:\dir\
            // becomes "c:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Runs the file without a window, with its working directory set to the file's folder,
        /// capturing standard output only. It returns the exit code, or 999 when the process
        /// outlives timeOut and is killed. Nonzero exit codes and timeouts log the captured output.
        /// A file that cannot be started throws to the caller.
        /// </summary>
        public static int StartCmdProcess(string file, string args, int timeOut)
        {
            int exitCode = 999;
            ProcessStartInfo procStartInfo = new ProcessStartInfo(file);
            procStartInfo.UseShellExecute = false;
            procStartInfo.RedirectStandardInput = false;
            procStartInfo.RedirectStandardOutput = true;
            procStartInfo.RedirectStandardError = false;
            procStartInfo.CreateNoWindow = true;
            procStartInfo.Arguments = args;
            procStartInfo.WorkingDirectory = Path.GetDirectoryName(file);
            // Sets the start up information to the process about to be launched.
            using (Process thisProcess = Process.Start(procStartInfo))
            {
                // The output is read in the background, so a child that keeps stdout open cannot
                // hold off the timeout, and its output never fills the pipe.
                var outRead = thisProcess.StandardOutput.ReadToEndAsync();

                // Check to see if the process is launched
                if (thisProcess.WaitForExit(timeOut))
                {
                    exitCode = thisProcess.ExitCode;
                    // Retrieves the ended process' exit code
                    if (exitCode != 0)
                        Engine.Log(LogLevel.Standard, string.Format("Error during {0} test. {1} exitcode:{2}, output:\n{3}",
                            TestName, Path.GetFileName(file), exitCode.ToString(), outRead.Result));
                }
                else
                {
                    // Process timed out, kill it; output still held open after that is not waited for
                    thisProcess.Kill();
                    // After the kill, reading the output gets up to another timeOut to finish, so
                    // a timed-out run can take about twice timeOut in total.
                    Engine.Log(LogLevel.Standard, string.Format("Error during {0} test. {1} output:\n{2}",
                        TestName, Path.GetFileName(file), outRead.Wait(timeOut) ? outRead.Result : string.Empty));
                }
            }
            return exitCode;
        }

        /// <summary>
        /// Expects the file text as two comma-separated pairs. The key is taken after the colon of
        /// the first pair; the user comes before the colon of the second pair and the encrypted
        /// password after it. For example, k:KEY,user:PASS gives key KEY, user user and encrypted
        /// password PASS. Text missing a comma or colon throws IndexOutOfRangeException.
        /// </summary>
        internal static string[] getMongoCreds(string credsFile)
        {
            string[] creds = new string[2];
            string allCreds = File.ReadAllText(credsFile);
            var key = allCreds.Split(',')[0].Split(':')[1];
            var plainUser = allCreds.Split(',')[1].Split(':')[0];
            var encPass = allCreds.Split(',')[1].Split(':')[1];
            creds[0] = plainUser;
            creds[1] = Decrypt(encPass, key, IV);

            return creds;
        }

        /// <summary>
        /// All three inputs are Base64. The key is fitted to 16 bytes, so AES-128 is used with the
        /// Aes.Create defaults of CBC mode and PKCS7 padding. StreamReader turns the plaintext into
        /// a string, honouring a byte order mark and otherwise reading UTF-8.
        /// </summary>
        internal static string Decrypt(string data, string key, string iv)
        {
            byte[] encData = Convert.FromBase64String(data);
            byte[] encKey = Convert.FromBase64String(key);
            byte[] encIv = Convert.FromBase64String(iv);

            // Declare the decrypted string that we'll be returning to the user
            string decryptedData = null;

            // Create a new instance of the Aes class.
            using (var algo = Aes.Create())
            {
                // Sets the key
                algo.Key = setAESKeySize(encKey, AESEncryptionByteKeySize);
                // Gets user initialization vector (IV)
                algo.IV = encIv;

                // Get the decryptor we'll be using to decrypt it back
                ICryptoTransform decryptor = algo.CreateDecryptor(algo.Key, algo.IV);

                // Create a new MemoryStream to decrypt from
                using (var msDecrypt = new MemoryStream(encData))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            decryptedData = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return decryptedData;
        }

        // for aes key up to 256bit size
        private static byte[] setAESKeySize(byte[] key, int keySize)
        {
            // Short keys are extended with their own bytes: a 6-byte key grows to 12 by appending
            // its first 6 bytes, then to 16 by appending the first 4. Longer keys keep only their
            // first 16 bytes.
            if (key.Length < keySize)
            {
                // repeating the key to account for shorter key
                while (key.Length < keySize)
                    key = key.Concat(key.Take(keySize - key.Length)).ToArray();
            }
            else if (key.Length > keySize)
            {
                // cut-off key when too long
                key = key.Take(keySize).ToArray();
            }

            return key;
        }
    }
}

/*
 * Checks the JVM connectors container. It starts the Discovery service the container depends on,
 * then the container service itself, and once the container runs it launches the update utility
 * under the 64-bit Program Files folder with "--jvm --list". The check passes only when that
 * utility exits with code 0; a service problem or a nonzero exit sets a message naming the
 * service. The same 30-second timout covers both service waits, the process and the output wait
 * after a kill, so one run can take about two minutes in the worst case.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json.Linq;

namespace Prism.Setup.UX.FeatureTree.Tests
{
    using Process = System.Diagnostics.Process;

    public class TestJVMContainer : TestBase
    {
        public const string TestName = "TestJVMContainer";
        public const string ServiceName = "Fenbeno.JVMConnectorsContainer";
        public const string ServiceDisplayName = "JVM Connectors Container";
        public const string DependServiceName = "Fenbeno.Discovery";
        public const string CommandArgs = @"--jvm --list";
        public const string UtilExe = @"Fenbeno\DataConnectors\Tools\UpdateUtility\UpdateUtility.exe";
        /// <summary>
        /// Milliseconds: 30 * 1000 is 30 seconds.
        /// </summary>
        public const int timout = 30*1000;

        public override bool Execute()
        {
            var retVal = false;
            bool isSvcRunning = false;
            try
            {
                Engine.Log(LogLevel.Standard, $"Starting {TestName} test");
                // The result for the dependency is not checked; only the container's status below
                // decides the outcome.
                SetService(DependServiceName, timout, ServiceControllerStatus.Running);

                var response = SetService(ServiceName, timout, ServiceControllerStatus.Running);
                switch (response)
                {
                    case MyServiceStatus.NotFound:
                        // Service was not found
                        ErrorMessage = TrackingErrorMessage = $"{ServiceDisplayName} service was not found";
                        break;
                    case MyServiceStatus.CannotStart:
                        // Service cannot be set
                        ErrorMessage = TrackingErrorMessage = $"Cannot start {ServiceDisplayName} service";
                        break;
                    case MyServiceStatus.Error:
                        // Service cannot be set
                        ErrorMessage = TrackingErrorMessage = $"Failed to validate {ServiceDisplayName} service";
                        break;
                    case MyServiceStatus.AlreadySet:
                        isSvcRunning = true;
                        break;
                    case MyServiceStatus.SetSuccessfully:
                        isSvcRunning = true;
                        break;
                }

                if(isSvcRunning)
                {
                    // Path.Combine joins the relative UtilExe onto the folder, for example giving
                    // C:\Program Files\ followed by UtilExe.
                    var file = Path.Combine(GetProgramFilesX64(), UtilExe);
                    var ret = StartCmdProcess(file, CommandArgs, timout);
                    switch (ret)
                    {
                        case 0:
                            retVal = true;
                            break;
                        default:
                            ErrorMessage = TrackingErrorMessage = $"Failed to retrieve data from {ServiceDisplayName} service";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing utility executable makes Process.Start throw, and that case also ends
                // here with this generic message.
                ErrorMessage = TrackingErrorMessage = $"Failed testing {ServiceDisplayName} service";
                Engine.Log(LogLevel.Standard, $"Error during test: {TestName}\n{ex.Message}\n");
            }
            return retVal;
        }

        /// <summary>
        /// Returns the process's exit code, or 999 when the process does not exit within timeOut
        /// milliseconds. Only standard output is captured, and it is used only for the log when the
        /// run fails.
        /// </summary>
        public static int StartCmdProcess(string file, string args, int timeOut)
        {
            int status = 999;
            ProcessStartInfo psi = new ProcessStartInfo(file);

            psi.UseShellExecute = false;
            psi.RedirectStandardInput = false;
            // Redirected output has to be drained while the process runs; otherwise a child that
            // fills the pipe buffer blocks, and the run would look like a timeout.
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = false;
            psi.CreateNoWindow = true;
            psi.Arguments = args;
            // Relative paths used by the utility resolve against the executable's own folder.
            psi.WorkingDirectory = Path.GetDirectoryName(file);

            using (Process process = Process.Start(psi))
            {
                // Standard output is read in the background, so the timeout runs from the start
                // even while the process keeps its output open.
                var output = process.StandardOutput.ReadToEndAsync();

                if (process.WaitForExit(timeOut))
                {
                    status = process.ExitCode;
                    if (status != 0) Engine.Log(LogLevel.Standard, $"Error during {TestName} test. {Path.GetFileName(file)} exitcode:{status}, output:\n{output.Result}");
                }
                else
                {
                    // On timeout the process is killed and 999 is returned, which the caller treats as
                    // a failure; output still held open after that is not waited for.
                    process.Kill();
                    Engine.Log(LogLevel.Standard, $"Error during {TestName} test. {Path.GetFileName(file)} output:\n{(output.Wait(timeOut) ? output.Result : string.Empty)}");
                }
            }
            return status;
        }

    }
}

/*
 * Shared base for installer checks. Each check overrides Execute to return pass or fail, and on
 * failure fills ErrorMessage and TrackingErrorMessage for its caller. The static helpers return
 * the 64-bit Program Files folder and drive a Windows service to Running or Stopped, reporting the
 * outcome as a MyServiceStatus value instead of throwing.
 */
using System;
using System.ServiceProcess;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Prism.Setup.UX.FeatureTree.Tests
{
    public class TestBase
    {
        public string ErrorMessage { get; set; }
        public string TrackingErrorMessage { get; set; }

        /// <summary>
        /// The application's engine, for the checks' logs and variables.
        /// </summary>
        public static Engine Engine
        {
            get { return WixUx.Model.Engine; }
        }

        /// <summary>
        /// The base check has nothing to verify and always passes; derived checks replace it with
        /// their own logic.
        /// </summary>
        public virtual bool Execute()
        {
            return true;
        }

        #region Environment
        /// <summary>
        /// A 32-bit process on 64-bit Windows gets the x86 folder from SpecialFolder.ProgramFiles,
        /// so the ProgramW6432 variable is read instead. In every other case the special folder
        /// already is the native one.
        /// </summary>
        public static string GetProgramFilesX64()
        {
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                return Environment.GetEnvironmentVariable("ProgramW6432");

            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }
        #endregion Environment

        #region Service
        /// <summary>
        /// Only Stopped and Running trigger an action, so any other requested state the service is
        /// not already in returns SetSuccessfully with nothing done. A WaitForStatus that runs past
        /// timeoutMilliseconds becomes CannotStart, when stopping as well as starting. Any other
        /// exception becomes Error, and the controller is disposed on every path.
        /// </summary>
        public static MyServiceStatus SetService(string serviceName, int timeoutMilliseconds, ServiceControllerStatus serviceControllerStatus)
        {
            var service = new ServiceController(serviceName);

            try
            {
                if (service != null)
                {
                    if (service.Status == serviceControllerStatus)
                    {
                        return MyServiceStatus.AlreadySet;
                    }
                    else if (serviceControllerStatus == ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(serviceControllerStatus, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                    }
                    else if (serviceControllerStatus == ServiceControllerStatus.Running)
                    {
                        service.Start();
                        service.WaitForStatus(serviceControllerStatus, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                    }
                    return MyServiceStatus.SetSuccessfully;
                }
                else
                {
                    return MyServiceStatus.NotFound;
                }
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                return MyServiceStatus.CannotStart;
            }
            catch (Exception)
            {
                return MyServiceStatus.Error;
            }
            finally
            {
                service.Dispose();
            }
        }

        public enum MyServiceStatus
        {
            SetSuccessfully,
            AlreadySet,
            NotFound,
            CannotStart,
            Error
        }
        #endregion
    }
}

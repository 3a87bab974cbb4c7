using System;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Prism.Setup.UX.Helper
{
    public static class ThreadTools
    {
        /// <summary>
        /// Runs work off the calling thread, then onDone, or onError with the exception, on the
        /// application's dispatcher when there is one (else on the worker thread).
        /// </summary>
        public static void Run(string name, Action work, Action onDone, Action<Exception> onError)
        {
            Task.Factory.StartNew(() =>
            {
                Exception error = null;
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    error = e;
                    WixUx.Model.Engine.Log(LogLevel.Error, string.Format("{0} failed: {1}", name, e.Message));
                }
                Action then = error == null ? onDone : () => onError(error);
                if (WixUx.Dispatcher != null) WixUx.Dispatcher.Invoke(then);
                else then();
            });
        }
    }
}

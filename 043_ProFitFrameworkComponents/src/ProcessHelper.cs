using System;
using System.Diagnostics;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Opens a file or program through the shell; when that fails, it is opened again with the
    /// run-as verb, so the user can open it as another user.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Each failed attempt is handed to onException, the direct start first, then the run-as
        /// start; the second failure ends the call without throwing.
        /// </summary>
        public static void StartProcessWithRunAsFallback(string fileName, string arguments, Action<Exception> onException)
        {
            var startInfo = new ProcessStartInfo(fileName) { UseShellExecute = true };
            if (arguments != null)
            {
                startInfo.Arguments = arguments;
            }

            try
            {
                Process.Start(startInfo);
                return;
            }
            catch (Exception ex)
            {
                onException?.Invoke(ex);
            }

            try
            {
                startInfo.Verb = "runas";
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                onException?.Invoke(ex);
            }
        }
    }
}

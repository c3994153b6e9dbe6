using System.Runtime.InteropServices;

namespace ProFit.Framework.Components.Http
{
    /// <summary>
    /// ProFit implementation of Http Utilities class.
    /// </summary>
    public static class HttpUtilities
    {
        /// <summary>
        /// Determines whether a internet connection is present.
        /// </summary>
        /// <returns>An indication whether an internet connection is present.</returns>
        public static bool IsConnectedToInternet()
        {
            // The description flags are discarded; only the boolean result is used.
            return InternetGetConnectedState(out int description, 0);
        }

        /// <summary>
        /// Determines whether an internet connection is present through the InternetGetConnectedState function.
        /// </summary>
        /// <param name="description">Connection description.</param>
        /// <returns>An indication whether an internet connection is present.</returns>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(out int description, int reservedValue);
    }
}

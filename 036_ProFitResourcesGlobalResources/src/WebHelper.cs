using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using Windows.Networking.Connectivity;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// Some utitlies used for web sites access
    /// </summary>
    public static class WebHelper
    {
        /// <summary>
        /// Backing value from the last network status check, before any config override is applied.
        /// </summary>
        private static bool _isConnectedToInternet;

        /// <summary>
        /// Reads the state once up front, then keeps it current from the OS network change
        /// notification for the life of the process.
        /// </summary>
        static WebHelper()
        {
            UpdateInternetConnectivity();
            NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged;
        }

        private static void UpdateInternetConnectivity()
        {
            var profile = NetworkInformation.GetInternetConnectionProfile();
            // A null profile (no connection at all) gives null, which compares unequal and so
            // counts as not connected. Local-only or captive-portal levels also count as not
            // connected.
            IsConnectedToInternet = profile?.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
        }

        private static void NetworkInformation_NetworkStatusChanged(object sender)
        {
            UpdateInternetConnectivity();
        }

        /// <summary>
        /// Fires when the connection status changes from off to on or vice versa.
        /// </summary>
        public static event EventHandler ConnectedToInternetStateChanged;

        /// <summary>
        /// Are we connected to the internet
        /// NOTE: This is not a guarantee that an internet connection is available
        /// it only tells us we have a connection (works with VPN and wifi)
        /// </summary>
        public static bool IsConnectedToInternet
        {
            get
            {
                // The override is read on every get, so a changed setting takes effect without a
                // restart. The comparison is case-insensitive, and any value other than "alwayson"
                // or "alwaysoff" falls back to the detected state.
                string forceInternetConnection = ConfigurationManager.AppSettings["ForceInternetConnection"];

                if (!string.IsNullOrWhiteSpace(forceInternetConnection))
                {
                    string forceInternetConnectionNormalized = forceInternetConnection.ToLower(CultureInfo.InvariantCulture);
                    if (forceInternetConnectionNormalized == "alwayson")
                    {
                        return true;
                    }
                    if (forceInternetConnectionNormalized == "alwaysoff")
                    {
                        return false;
                    }
                }

                return _isConnectedToInternet;
            }

            private set
            {
                // The event only fires when the detected state actually flips, and it is raised
                // with a null sender because the class is static. The config override never raises
                // it.
                if (_isConnectedToInternet != value)
                {
                    _isConnectedToInternet = value;
                    // This may run on the OS notification thread, not the UI thread, so UI
                    // handlers need to dispatch.
                    ConnectedToInternetStateChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns the default web browser
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultBrowser()
        {
            string browser;
            try
            {
                // Major version 6 and above covers every current Windows release, so in practice
                // the UserChoice path is used.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
                {
                    // Vista or higher
                    browser = GetDefaultBrowserForVistaAndLater();
                    if (File.Exists(browser))
                    {
                        return browser;
                    }
                }
                else
                {
                    // Win 95/98/
                    browser = GetDefaultBrowserForXP();
                    if (File.Exists(browser))
                    {
                        return browser;
                    }
                }
            }
            catch
            {
                // too bad - fall through to the fallback behavior - return the iexplore.exe filepath
            }

            // Reached when the registry lookup throws, returns an empty string, or names a file
            // that does not exist.
            browser = GetIEBrowser();
            if (File.Exists(browser))
            {
                return browser;
            }

            BasicLogManager.GetLogger(typeof(WebHelper)).Info("Unable to find a suitable web browser", null);
            // Callers must handle this when neither the registry nor the fixed Internet Explorer
            // path gives an existing file.
            throw new NotSupportedException("Default browser not found");
        }

        /// <summary>
        /// Windows Vista and later stores the default app choice under:
        /// HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\URLAssociations\http\UserChoice
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultBrowserForVistaAndLater()
        {
            var keyName = string.Empty;
            // get the current dafult browser for the current user
            using (var defBrowserKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                // A missing UserChoice key or Progid value throws here, and GetDefaultBrowser
                // catches it.
                keyName = defBrowserKey.GetValue("Progid").ToString();
            }

            // with that name get the path to the browser exe
            var browserKeyName = keyName + @"\shell\open\command";
            var browser = string.Empty;

            using (var keyPath = Registry.ClassesRoot.OpenSubKey(browserKeyName))
            {
                if (keyPath == null)
                {
                    return "";
                }

                try
                {
                    // The command is lowercased and stripped of quotes. For example, "c:\x\b.exe"
                    // --flag "%1" becomes c:\x\b.exe --flag %1.
                    browser = keyPath.GetValue(null).ToString().ToLower(CultureInfo.InvariantCulture).Replace("\"", "");

                    // Keeps the text up to and including the last ".exe", so c:\x\b.exe --flag %1
                    // becomes c:\x\b.exe. If there is no ".exe", LastIndexOf gives -1 and the
                    // length becomes 3.
                    if (!browser.EndsWith(".exe"))
                    {
                        //get rid of everything after the ".exe"
                        browser = browser.Substring(0, browser.LastIndexOf(".exe", StringComparison.Ordinal) + 4);
                    }
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(typeof(WebHelper)).Info("Exception while getting default browser (Vista or greater) name from registry: " + ex.Message, null);
                    return string.Empty;
                }
            }

            return browser;
        }

        /// <summary>
        /// Windows XP stores the default browser under:
        /// HKEY_CLASSES_ROOT\http\shell\open\command
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultBrowserForXP()
        {
            RegistryKey httpKey = null;
            var browser = string.Empty;

            try
            {
                httpKey = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);

                //get rid of everything after the ".exe"
                browser = httpKey.GetValue(null).ToString().ToLower(CultureInfo.InvariantCulture).Replace("\"", "");

                // This check matches any ending in "exe", not only ".exe", unlike the Vista path.
                if (!browser.EndsWith("exe"))
                    browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);

            }
            catch (Exception e)
            {
                BasicLogManager.GetLogger(typeof(WebHelper)).Info("Exception while getting default browser(XP) name from registry: " + e.Message, null);
                return string.Empty;
            }
            finally
            {
                // Closed in finally so the key is released on both the success and the exception
                // path.
                httpKey?.Close();
            }
            return browser;
        }

        /// <summary>
        /// Last fallback, which returns an empty string when the fixed path does not exist so that
        /// the caller's File.Exists check fails.
        /// </summary>
        private static string GetIEBrowser()
        {
            // The apps are being fakely installed as admin so we cannot reference the 
            // user's AppData directory (%LOCALAPPDATA%) nor roaming profile directory (%APPDATA%).
            // It really should be the System's directory where IE is installed not app specific
            if (File.Exists(@"C:\Program Files\Internet Explorer\iexplore.exe"))
            {
                return @"C:\Program Files\Internet Explorer\iexplore.exe";
            }

            return string.Empty;
        }
    }
}

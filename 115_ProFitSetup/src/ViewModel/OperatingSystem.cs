/*
 * Decides whether the running Windows meets the install requirement. Valid parses the service pack
 * from Environment.OSVersion and stores its number in ProgramArgumentMode. It then passes the OS
 * version held there to OSCheck, which requires 10 or higher. IsWindows11 reads the build number
 * from the registry on its own.
 */
using System;
using System.Linq;
using ProFit.Setup.InstallProcess;
using Microsoft.Win32;
using ProFit.Setup.Model;

namespace ProFit.Setup.ViewModel
{
    internal class OperatingSystem
    {
        private const int win7SP = 1;
        private const int win2008r2 = 1;

        internal bool Valid()
        {
            var log = new Log4Wrap(typeof(OperatingSystem));

            var servicePack = Environment.OSVersion.ServicePack;

            log.Log("Service pack", servicePack);
            // Only Valid stores ServicePackNumber, so WarningValid reads a meaningful number only
            // after Valid has run.
            ProgramArgumentMode.Instance.ServicePackNumber = ServicePackNumber(servicePack);

            return OSCheck(ProgramArgumentMode.Instance.OSVersion, ProgramArgumentMode.Instance.ServicePackNumber);
        }

        internal bool WarningValid()
        {
            return OSWarningCheck(ProgramArgumentMode.Instance.OSVersion, ProgramArgumentMode.Instance.ServicePackNumber);
        }

        internal bool OSWarningCheck(double version, int servicePackNumber)
        {
            return false;
        }

        private bool OSCheck(double version, int servicePackNumber)
        {
            var log = new Log4Wrap(typeof(OperatingSystem));
            log.Log("--- Win version: " + version.ToString() + " Service Pack: " + servicePackNumber.ToString());

            return version >= 10;
        }

        public bool IsServerEdition()
        {
            return ProgramArgumentMode.Instance.IsServer;
        }

        private int ServicePackNumber(string servicePack)
        {
            // Takes the last space-separated token: "Service Pack 1" gives 1, while null, empty,
            // or text ending in a non-number gives 0.
            return int.TryParse((servicePack ?? string.Empty).Split(' ').Last(), out int result) ? result : 0;
        }

        public static bool IsWindows11()
        {
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    // Build 22000 or higher counts as Windows 11. A missing key or a non-string
                    // value throws into the catch below and yields false.
                    if (int.TryParse((string)subKey.GetValue("CurrentBuild"), out var currentBuild))
                    {
                        return currentBuild >= 22000;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}

// Stand-in for the module service's setup (Setup.exe beside the Bootstrapper), which is not part of this
// source: it installs its product version, as Windows Installer would record it, into the registry record
// that the Windows Installer stand-in (stubs/msi) answers from, and exits with 0, or 1603 when it can't.
// Arguments (/s, /v"/qb" or /v"/qn") only set how much of the setup's interface shows: it shows none.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

[assembly: AssemblyFileVersion("1.1.0.0")]

namespace ProFit.Stubs.Setup
{
    internal static class Setup
    {
        private const string UpgradeCode = "{95469C46-5FC3-4C2C-BB6F-23F71B0EF93D}";
        private const string ProductCode = "{2B8C5F0A-7D41-4E96-A3C2-5E1F9B0D4C37}";

        private static int Main()
        {
            try
            {
                var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\" + Pack(UpgradeCode)))
                {
                    key.SetValue(Pack(ProductCode), string.Empty);
                }
                using (var key = Registry.LocalMachine.CreateSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\" + Pack(ProductCode) + @"\InstallProperties"))
                {
                    key.SetValue("DisplayName", "ModuleApiService");
                    key.SetValue("DisplayVersion", version);
                }
                // Mono keeps a timer for each changed key; a process that ends while Mono's timer thread is still
                // sorting those timers dies at shutdown with exit code 1, so that thread is given time to settle.
                Thread.Sleep(200);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1603;
            }
        }

        /// <summary>
        /// Windows Installer's packed form of a code: the first three groups reversed, the bytes of the last two swapped.
        /// </summary>
        private static string Pack(string code)
        {
            var hex = code.Replace("{", string.Empty).Replace("}", string.Empty).Replace("-", string.Empty);
            var packed = new char[32];
            for (var i = 0; i < 32; i++)
            {
                packed[i] = hex[i < 8 ? 7 - i : i < 12 ? 19 - i : i < 16 ? 27 - i : i ^ 1];
            }
            return new string(packed);
        }
    }
}

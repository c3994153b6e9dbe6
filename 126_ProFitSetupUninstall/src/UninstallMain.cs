/*
 * Runs a Windows Forms setup utility that hands the command line to PromptWindow, but only for an
 * administrator while none of the three host processes is running. Its Reinstall and Uninstall
 * methods drive repair and removal of the product's MSI packages. Both paths read the product's
 * HKLM key through GetUninstallKey, map product GUIDs to cached MSI files through GetStoredMSI and
 * the packed-GUID helpers, stop the tray helper processes, and call MsiInterop.MsiInstallProduct.
 * Uninstall first tries an embedded PowerShell script backed by a JSON manifest, and falls back to
 * in-process steps when that route is unavailable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using ProFit.Setup.Translation;
using ProFitStringEnums;

namespace ProFit.Setup.Uninstall
{
    class UninstallMain
    {
        // this one looks silly but the start menu metadata is stored with the title Zenrovio\ProFit\Pro Fit and not translated for now

        /// <summary>
        /// The untranslated company name for legacy start menu keys
        /// </summary>
        private const string UNTRANSLATED_COMPANY_NAME = "Zenrovio";

        /// <summary>
        /// The untranslated product name for legacy start menu keys
        /// </summary>
        private const string UNTRANSLATED_PRODUCT_NAME_NO_SPACE = "ProFit";

        #region Utility Methods
        /// <summary>
        ///     Application entry point
        /// </summary>
        /// <param name="args">command line arguments</param>
        static void Main(string[] args)
        {
            bool isadmin;

            // Visual styles and text rendering must be set before the first window or message box
            // is created, which is why these calls come before any MessageBox or Application.Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // These English texts remain in use for any translation lookup that is not reached or
            // that throws.
            string setuputilitytitle = "Windows Setup Utility";
            string setuputilitynotadmin = "The Windows account you are currently logged on with does not have administrative privileges, which are required uninstall this software. Please use an administrator account, and run uninstaller again.";
            string setuputilityproficurrentlyrunning = "Pro Fit is currently running. Please shut down Pro Fit before modifying the install.";

            // Lookups run in order, so if a later one throws, the earlier texts stay translated
            // and the rest keep their defaults. The running-message format receives
            // Environment.NewLine as its {0} argument.
            try
            {
                setuputilitynotadmin = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_NotAdminUninstall);
                setuputilityproficurrentlyrunning = string.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_ProfitCurrentlyRunning), Environment.NewLine);
                setuputilitytitle = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_SetupUtility);
            }
            catch
            {
                // using defaults from above
            }

            // The identity is disposed after the checks, so the principal is used only inside this
            // block.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                var principal = new WindowsPrincipal(identity);

                // The check uses the current token; under User Account Control a non-elevated
                // administrator's filtered token reports false here, which leads to the not-admin
                // warning.
                isadmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                bool profitIsRunning = IsProFitRunning();

                // The admin check comes first: a non-admin sees only the not-admin warning even
                // when a host process is running. In either warning case no window opens, and Main
                // returns.
                if (isadmin && !profitIsRunning)
                {
                    // Application.Run blocks until the PromptWindow closes; the command-line
                    // arguments are passed through unchanged.
                    Application.Run(new PromptWindow(args));
                }
                else if (!isadmin)
                {
                    MessageBox.Show(setuputilitynotadmin, setuputilitytitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (profitIsRunning)
                {
                    MessageBox.Show(setuputilityproficurrentlyrunning, setuputilitytitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Returns the common data directory of ProFit, whilst also ensuring its existence
        /// </summary>
        private static string CommonApplicationDataDirectory
        {
            // Reading this property has a side effect. It combines CommonApplicationData with the
            // fixed untranslated company and product folder names and creates that folder if it is
            // absent, so even Reinstall, which only reads, may leave an empty folder behind.
            get
            {
                // Common directory
                string directory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                                                                                                UNTRANSLATED_COMPANY_NAME,
                                                                                                UNTRANSLATED_PRODUCT_NAME_NO_SPACE);

                // Ensures the common directory exists
                if (!Directory.Exists(directory))
                {
                    // CreateDirectory also creates any missing parent folders, and throws if the
                    // caller cannot write there.
                    Directory.CreateDirectory(directory);
                }

                return directory;
            }
        }

        /// <summary>
        ///     Handles reinstalling all ProFit applications
        /// </summary>
        public static void Reinstall(bool bypass)
        {
            // English fallbacks for Reinstall; they are replaced in order by the translations
            // below, as in Main.
            string setuputilityrepaireprofit = "Are you sure you wish to repair Pro Fit?";
            string setuputilityproficurrentlyrunning = "Pro Fit is running. Please close Pro Fit first";
            string setuputilitytitle = "Pro Fit Setup Utility";

            try
            {
                setuputilityrepaireprofit = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_RepairProFit);
                setuputilityproficurrentlyrunning = string.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_ProfitCurrentlyRunning), Environment.NewLine);
                setuputilitytitle = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_SetupUtility);
            }
            catch
            {
                // using defaults from above
            }

            // stop user if Pro Fit is running
            if (!IsProFitRunning())
            {
                // Holds the full path of the install XML file in the common data directory. If the
                // file is absent, the StreamReader below throws, and the exception leaves
                // Reinstall.
                string installDir = Path.Combine(CommonApplicationDataDirectory, "ProFitInstall.xml");
                string installLocation = string.Empty;
                // Handed to ReinstallFeature, which sets it from CheckDisk for each MSI feature
                // before comparing it.
                int currentDisk = 0;
                using (TextReader reader = new StreamReader(installDir))
                {
                    // Only the file's first line is read. It is used as the folder that each
                    // feature's Exec file name is combined with to locate the MSI.
                    installLocation = reader.ReadLine();
                }

                // The same file is opened a second time with shared read access and parsed through
                // XDoc.Read. Only the root's direct Feature children are passed on; nested Feature
                // elements are reached by recursion.
                using (var doc = File.Open(installDir, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    IEnumerable<XElement> root = XDoc.Read(doc).Root.Elements("Feature");

                    DialogResult response = DialogResult.No;

                    // A bypass call skips the confirmation dialog and acts as if the user chose
                    // Yes; otherwise only a Yes answer proceeds.
                    if (bypass)
                    {
                        response = DialogResult.Yes;
                    }
                    else
                    {
                        response = MessageBox.Show(setuputilityrepaireprofit, setuputilitytitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }

                    if (response == DialogResult.Yes)
                    {
                        // As in Uninstall, the updater and cloud tray helpers are stopped before
                        // any MSI call runs.
                        KillUpdaterRunning();
                        KillCloudRunning();
                        ReinstallFeature(root, currentDisk, installLocation);
                    } // end reply
                }
            }
            else
            {
                // Reached when a host process is running; nothing is read or repaired.
                MessageBox.Show(setuputilityproficurrentlyrunning, setuputilitytitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        ///     Handles the reinstall of a feature
        /// </summary>
        /// <param name="features">List of features to install</param>
        private static void ReinstallFeature(IEnumerable<XElement> features, int currentDisk, string installLocation)
        {
            // Features are repaired depth-first in document order, and each MSI feature is
            // repaired before its own nested features. A feature is skipped along with everything
            // nested under it if it is not of type MSI, if its name contains the excluded text, if
            // it has no InstallCheck, or if its check value is missing from the registry.
            foreach (var feature in features)
            {
                // Attribute(...).Value throws NullReferenceException when the attribute is
                // missing. Every Feature must therefore carry ExecType, and MSI features must also
                // carry Name, Exec and Disk.
                var execType = feature.Attribute("ExecType").Value;
                var nestedFeatures = feature.Elements("Feature");

                // execute feature
                if (execType.Equals("MSI", StringComparison.CurrentCultureIgnoreCase))
                {
                    var featureName = feature.Attribute("Name").Value;
                    if (!featureName.Contains("SpeedPort Programmer")) // Exceptions for SpeedPort Programmer
                    {
                        // A feature without a Checks element throws rather than being skipped; a
                        // Checks element without InstallCheck is skipped.
                        var installcheck = feature.Element("Checks").Element("InstallCheck");
                        if (installcheck != null)
                        {
                            // The feature counts as installed only when the registry value named
                            // by CheckItem exists under the product key. GetUninstallKey returns
                            // null for a missing value or a failed read.
                            string uninstallkey = GetUninstallKey(installcheck.Attribute("CheckItem").Value);

                            if (uninstallkey != null)
                            {
                                string exe = feature.Attribute("Exec").Value;
                                // Exec is relative to the first line of the install XML. For
                                // example, a location of D:\ and Exec Setup\Core.msi give
                                // D:\Setup\Core.msi.
                                string msipath = Path.Combine(installLocation, exe);

                                string disk = feature.Attribute("Disk").Value;
                                int msiDisk = -1;

                                // An empty Disk shows an error and returns from this call. The
                                // remaining siblings at this level and their nested features are
                                // then not repaired, while callers higher in the recursion
                                // continue with their own siblings.
                                if (string.IsNullOrEmpty(disk))
                                {
                                    MessageBox.Show("Error: Unable to repair " + featureName, "Pro Fit Repair Utility");
                                    return;
                                }

                                // Disk must be an integer string in invariant format; a value such
                                // as "A" throws FormatException.
                                msiDisk = Convert.ToInt32(disk, CultureInfo.InvariantCulture);
                                // CheckDisk only tests whether the MSI file exists, so diskCheck
                                // is true exactly when the file is present. For example, Disk "2"
                                // with the file missing gives -1 != 2 and the prompt below.
                                currentDisk = CheckDisk(msipath, msiDisk);
                                bool diskCheck = (msiDisk == currentDisk);

                                string setuputilitytitle = "Pro Fit Setup Utility";
                                string setuputilityinsertdisk = "Please insert disk " + msiDisk;

                                try
                                {
                                    setuputilitytitle = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_SetupUtility);
                                    // The translated prompt is a format string that takes the disk
                                    // number as {0}.
                                    setuputilityinsertdisk = string.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_Case11), msiDisk);
                                }
                                catch
                                {
                                    // use above defaults
                                }

                                // There is no cancel path: the prompt repeats until a file appears
                                // at msipath. Once it exists, the MSI is repaired with REPAIR=ALL
                                // REINSTALLMODE=VOMUS. The method then recurses into this
                                // feature's nested features with the same install location.
                                while (!diskCheck)
                                {
                                    MessageBox.Show(setuputilityinsertdisk, setuputilitytitle);
                                    currentDisk = CheckDisk(msipath, msiDisk);
                                    diskCheck = (msiDisk == currentDisk);
                                }

                                // executing repair
                                MsiInterop.MsiInstallProduct(msipath, "REPAIR=ALL REINSTALLMODE=VOMUS");

                                // repair nested features of this feature
                                ReinstallFeature(nestedFeatures, currentDisk, installLocation);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the file exists on the drive
        /// </summary>
        /// <param name="msipath">MSI path</param>
        /// <param name="msiDisk">Required MSI Disk</param>
        /// <returns>-1 if the MSI has not been found, else the diskId of the MSI</returns>
        private static int CheckDisk(string msipath, int msiDisk)
        {
            // The disk number is never read from any media. The result depends only on whether the
            // file exists, so a file at that path counts as the requested disk.
            int foundDisk = -1;

            FileInfo fileInfo = new FileInfo(msipath);
            // FileInfo.Exists returns false rather than throwing for a missing file or an
            // inaccessible path.
            if (fileInfo.Exists)
            {
                foundDisk = msiDisk;
            }

            return foundDisk;
        }

        /// <summary>
        ///     Handles full uninstall of the ProFit programs
        /// </summary>
        public static void Uninstall(bool bypass)
        {
            // English fallbacks for Uninstall, replaced in order by the translations below, as in
            // Main.
            string setuputilityuninstallprofit = "Are you sure you want to uninstall Pro Fit?";
            string setuputilityproficurrentlyrunning = "Pro Fit is running. Please close Pro Fit first";
            string setuputilitytitle = "Pro Fit Setup Utility";

            try
            {
                setuputilityuninstallprofit = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_UninstallProFit);
                setuputilityproficurrentlyrunning = string.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_ProfitCurrentlyRunning), Environment.NewLine);
                setuputilitytitle = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_SetupUtility);
            }
            catch
            {
                // using defaults from above
            }

            // stop user if Pro Fit is running
            if (!IsProFitRunning())
            {
                DialogResult response = DialogResult.No;

                if (bypass)
                {
                    response = DialogResult.Yes;
                }
                else
                {
                    response = MessageBox.Show(setuputilityuninstallprofit, setuputilitytitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }

                // A bypass already forces response to Yes, so this holds exactly when the caller
                // bypassed or the user confirmed.
                if (bypass || (response == DialogResult.Yes))
                {
                    // Collects product GUIDs in removal order: the PB option first, then the
                    // Updater option, then the remaining options in registry enumeration order.
                    var guids = new List<string>();
                    // RemoveNoah runs before the options are read and before the helpers are
                    // stopped. It reads the InstallDir value itself to launch the host executable
                    // from that folder.
                    RemoveNoah();

                    // get install options
                    var installOptions = new List<string>();
                    // Stays null if no value name contains InstallDir or the key read fails. In
                    // that case the folder deletion below is skipped and the manifest records a
                    // null install directory.
                    string installDir = null;
                    try
                    {
                        using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                        {
                            // If the key is absent, stored is null and GetValueNames throws. The
                            // catch shows the exception text, and the method continues with an
                            // empty option list.
                            using (RegistryKey stored = localMachineKey?.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit"))
                            {
                                // populate install options list
                                foreach (var valueName in stored.GetValueNames())
                                {
                                    // Names are matched by substring, so any name containing
                                    // UninstallKey, such as UninstallKey.PB, becomes an install
                                    // option. A name containing both texts counts only as an
                                    // install option.
                                    if (valueName.Contains("UninstallKey"))
                                    {
                                        installOptions.Add(valueName);
                                    }
                                    else if (valueName.Contains("InstallDir"))
                                    {
                                        // Here GetUninstallKey acts as a general value reader: it
                                        // returns the InstallDir value's data, a folder path, not
                                        // a GUID.
                                        installDir = GetUninstallKey(valueName);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The full exception text is shown, and the uninstall continues with
                        // whatever was collected before the failure.
                        MessageBox.Show(ex.ToString());
                    }

                    // close the updater if running to avoid uninstall errors
                    KillUpdaterRunning();
                    // Both helper processes are stopped before either uninstall route runs.
                    KillCloudRunning();

                    // Try to run the embedded PowerShell uninstall script first.
                    var manifestPath = BuildUninstallManifest(installOptions, installDir);
                    // The script route is taken only when a manifest file was written this run and
                    // neither MachinePolicy nor UserPolicy sets a PowerShell execution policy.
                    // Otherwise the in-process steps below run.
                    if (!string.IsNullOrEmpty(manifestPath) && File.Exists(manifestPath) && !IsExecutionPolicyEnforcedByGroupPolicy())
                    {
                        // If extraction fails, scriptPath is null and the in-process steps below
                        // run instead.
                        var scriptPath = ExtractUninstallScript();
                        // PowerShell runs hidden, skips the profile, and bypasses execution policy
                        // for this process only. The script receives only its own path on the
                        // command line.
                        var startInfo = new ProcessStartInfo
                        {
                            FileName = "powershell.exe",
                            Arguments = string.Format("-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"{0}\"", scriptPath),
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            Verb = "runas"
                        };
                        // With shell execute off, Process.Start either returns a process or
                        // throws; a throw here is not caught and leaves Uninstall.
                        if (!string.IsNullOrEmpty(scriptPath) && Process.Start(startInfo) != null)
                        {
                            // Uninstall returns without waiting for the script, so the MSI
                            // removal, folder deletion, registry cleanup and shortcut deletion
                            // below are skipped in this process. RemoveNoah and the helper kills
                            // have already run at this point.
                            return;
                        }
                    }

                    // remove PB under its own guid
                    if (installOptions.Contains("UninstallKey.PB"))
                    {
                        // A missing or unreadable value gives null and adds nothing, but the
                        // option is still dropped from the list below.
                        string PBGuid = GetUninstallKey("UninstallKey.PB");
                        if (PBGuid != null)
                        {
                            guids.Add(PBGuid);
                        }

                        // Removing the option stops the general loop from adding the same GUID a
                        // second time.
                        installOptions.Remove("UninstallKey.PB");
                    }

                    // remove updater under its own guid
                    if (installOptions.Contains("UninstallKey.Updater"))
                    {
                        // Same handling as the PB option: a resolved GUID is added, and the option
                        // is then dropped.
                        string UpdaterGuid = GetUninstallKey("UninstallKey.Updater");
                        if (UpdaterGuid != null)
                        {
                            guids.Add(UpdaterGuid);
                        }

                        installOptions.Remove("UninstallKey.Updater");
                    }

                    // remove all other guids
                    foreach (string installOption in installOptions)
                    {
                        // Each remaining option is read again from the 64-bit view; any that no
                        // longer resolves is skipped without a message.
                        string guid = GetUninstallKey(installOption);
                        if (guid != null)
                        {
                            guids.Add(guid);
                        }
                    }

                    // uninstall everything using the stored MSIs
                    foreach (string guid in guids)
                    {
                        // Products whose cached MSI cannot be found, or no longer exists, are
                        // skipped without a message. The return code of each removal is ignored
                        // here, unlike in the single-GUID Uninstall overload.
                        string storedMSI = GetStoredMSI(guid);
                        if (!string.IsNullOrEmpty(storedMSI) && File.Exists(storedMSI))
                        {
                            MsiInterop.MsiInstallProduct(storedMSI, "REMOVE=ALL");
                        }
                    }

                    // Delete the install directory if it's empty
                    if (installDir != null && Directory.Exists(installDir) && Directory.GetFiles(installDir).Length == 0 &&
                        Directory.GetDirectories(installDir).Length == 0)
                    {
                        // Only an empty folder is removed: the condition checks both files and
                        // subfolders. An exception from this step is not caught.
                        Directory.Delete(installDir);
                    }

                    // Remove extras from registry
                    try
                    {
                        // Both the 64-bit and 32-bit views are cleaned; a view without the key
                        // gives null and is passed over.
                        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                        {
                            using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                            {
                                using (RegistryKey rKey = localMachineKey?.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit", true))
                                {
                                    if (rKey != null)
                                    {
                                        // Passing false makes DeleteValue a no-op when the value
                                        // is absent instead of throwing.
                                        rKey.DeleteValue("InstallComplete", false);
                                        rKey.DeleteValue("InstallTime", false);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // if this fails it doesn't matter
                    }

                    // Remove extra shortcuts from the taskbar
                    try
                    {
                        // Searches the roaming AppData of the account running this process, so
                        // other users' pinned shortcuts are untouched. A missing folder throws,
                        // and the outer catch swallows it.
                        var taskbarShortcuts =
                            Directory.GetFiles(
                                                Path.Combine(
                                                                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                                                                "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar"), "Pro Fit*.lnk");

                        foreach (var shortcut in taskbarShortcuts)
                        {
                            try
                            {
                                // Each deletion has its own catch, so a locked or read-only
                                // shortcut does not stop the rest.
                                File.Delete(shortcut);
                            }
                            catch
                            {
                                // do nothing
                            }
                        }
                    }
                    catch
                    {
                        // do nothing
                    }
                }
            }
            else
            {
                // Reached when a host process is running; nothing is removed.
                MessageBox.Show(setuputilityproficurrentlyrunning, setuputilitytitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Extracts the embedded UninstallProFit.ps1 script to a temp file and returns its path.
        /// </summary>
        private static string ExtractUninstallScript()
        {
            // Any failure, including a missing resource or an ACL or file error, gives null, which
            // makes Uninstall fall back to the in-process steps.
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                // Resource names carry a namespace prefix, so the match is a case-insensitive
                // suffix test, and the first matching name is used.
                var resourceName = System.Linq.Enumerable.FirstOrDefault(asm.GetManifestResourceNames(),
                    n => n.EndsWith("UninstallProFit.ps1", StringComparison.OrdinalIgnoreCase));
                if (resourceName == null) return null;

                // A random file name under the temp path gives each run its own new folder.
                var scriptDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                var dirSecurity = new DirectorySecurity();
                // SetAccessRuleProtection(true, false) blocks inheritance from the temp folder and
                // drops the inherited rules, so the new folder carries only the rules added next.
                dirSecurity.SetAccessRuleProtection(true, false);
                // Full control goes to the built-in Administrators group and LocalSystem,
                // inherited by subfolders and files.
                foreach (var sidType in new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid })
                {
                    dirSecurity.AddAccessRule(new FileSystemAccessRule(
                        new SecurityIdentifier(sidType, null),
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow));
                }
                // The security descriptor is applied as the folder is created.
                dirSecurity.CreateDirectory(scriptDir);

                var tempPath = Path.Combine(scriptDir, "UninstallProFit.ps1");
                // FileMode.CreateNew throws if the file already exists, and FileShare.None holds
                // the file exclusively while the resource is copied.
                using (var stream = asm.GetManifestResourceStream(resourceName))
                using (var fs = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    stream.CopyTo(fs);
                }
                return tempPath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds an uninstall manifest JSON file from the current registry and environment state.
        /// </summary>
        private static string BuildUninstallManifest(List<string> installOptions, string installDir)
        {
            // Records what the in-process route removes: MSI packages, the install folder,
            // registry values and keys, and pinned shortcuts. Each registry view and the shortcut
            // section swallow their own errors, so one failure leaves only that part empty.
            var manifest = new UninstallManifest();

            // MSI packages
            foreach (var installOption in installOptions)
            {
                // Options whose GUID cannot be read are left out. Packages are listed in registry
                // enumeration order; the PB-then-Updater ordering of the in-process route is not
                // applied here.
                var guid = GetUninstallKey(installOption);
                if (guid != null)
                {
                    // A resolved GUID is added even when GetStoredMSI returns an empty string, so
                    // CachedMsiPath may be empty.
                    var storedMsi = GetStoredMSI(guid);
                    manifest.MsiPackages.Add(new MsiPackageEntry
                    {
                        InstallOptionName = installOption,
                        ProductGuid = guid,
                        CachedMsiPath = storedMsi
                    });
                }
            }

            // Install directory
            manifest.InstallDirectory = installDir;

            // Registry value deletions
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (var lmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var stored = lmKey?.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit"))
                    {
                        // continue inside the using blocks still disposes the opened keys before
                        // the next view.
                        if (stored == null) continue;

                        // Lists the same two values that the in-process route deletes, one entry
                        // per view where the key exists. The view is recorded by its enum name,
                        // Registry64 or Registry32.
                        manifest.RegistryValueDeletions.Add(new RegistryValueDeletion
                        {
                            Hive = "HKEY_LOCAL_MACHINE",
                            View = view.ToString(),
                            SubKey = @"SOFTWARE\Zenrovio\ProFit",
                            ValueNames = new List<string> { "InstallComplete", "InstallTime" }
                        });
                    }
                }
                catch { }
            }

            // Manufacturer registry keys
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (var lmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var stored = lmKey?.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit"))
                    {
                        if (stored == null) continue;
                        // RemoveNoah runs earlier in Uninstall and tries to delete this subkey, so
                        // an entry is added only for a view where it still exists.
                        using (var manufacturerKey = stored.OpenSubKey("Manufacturers"))
                        {
                            if (manufacturerKey == null) continue;
                            manifest.RegistryKeyDeletions.Add(new RegistryKeyDeletion
                            {
                                Hive = "HKEY_LOCAL_MACHINE",
                                View = view.ToString(),
                                SubKey = @"SOFTWARE\Zenrovio\ProFit\Manufacturers",
                                DeleteTree = true
                            });
                        }
                    }
                }
                catch { }
            }

            // Taskbar shortcuts
            try
            {
                var shortcuts = Directory.GetFiles(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar"),
                    "Pro Fit*.lnk");
                // Paths come from the current user's pinned taskbar folder; a missing folder
                // leaves the list empty.
                manifest.PinnedShortcuts.AddRange(shortcuts);
            }
            catch { }

            // Write manifest to temp file
            try
            {
                // The manifest always goes to the same file name in the temp folder, and
                // File.WriteAllText overwrites any earlier file.
                var tempPath = Path.Combine(Path.GetTempPath(), "UninstallProFitManifest.json");
                var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
                File.WriteAllText(tempPath, System.Text.Json.JsonSerializer.Serialize(manifest, options));
                return tempPath;
            }
            catch { }

            // Null is returned only when writing the file fails, which makes Uninstall skip the
            // script route.
            return null;
        }

        /// <summary>
        /// Returns true if PowerShell execution policy is enforced by Group Policy,
        /// in which case we should use fallback uninstall logic.
        /// </summary>
        private static bool IsExecutionPolicyEnforcedByGroupPolicy()
        {
            // Each scope is queried in its own PowerShell process; the first scope that reports
            // anything other than Undefined returns true.
            foreach (var scope in new[] { "MachinePolicy", "UserPolicy" })
            {
                try
                {
                    using (var process = Process.Start(new ProcessStartInfo
                    {
                        FileName = "powershell.exe",
                        Arguments = string.Format("-NoProfile -Command \"Get-ExecutionPolicy -Scope {0}\"", scope),
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        RedirectStandardOutput = true
                    }))
                    {
                        // Output is read to the end before waiting, so a full pipe buffer cannot
                        // stall both processes; ReadToEnd returns once PowerShell closes its
                        // output.
                        var result = process.StandardOutput.ReadToEnd().Trim();
                        // The wait is capped at ten seconds; the result has already been read, so
                        // a timeout only means the exit was not observed.
                        process.WaitForExit(10000);
                        // Any non-empty text other than Undefined, such as AllSigned or
                        // Unrestricted, counts as a set policy and disables the script route.
                        if (!string.IsNullOrEmpty(result) && !result.Equals("Undefined", StringComparison.OrdinalIgnoreCase))
                        {
                            return true; // explicitly set — assume Group Policy
                        }
                    }
                }
                catch { }
            }
            // False means neither scope returned a defined policy, including the case where
            // powershell.exe could not be started and the catch swallowed the error.
            return false;
        }

        /// <summary>
        ///     Check for running updater and kill it so we can uninstall
        /// </summary>
        private static void KillUpdaterRunning()
        {
            // GetProcessesByName takes the process name without the .exe extension.
            var app = "ProFitUpdater.SystemTray";
            if (IsRunning(app))
            {
                KillApp(app);
            }
        }

        /// <summary>
        /// Check for running cloud and kill it to avoid uninstall errors
        /// </summary>
        private static void KillCloudRunning()
        {
            // Kill running Cloud app
            var cloudAppName = @"Zenrovio.Inspire.Cloud.SystemTray";
            // Called without a prior check: when no process matches, KillApp loops over an empty
            // array and does nothing.
            KillApp(cloudAppName);
        }

        /// <summary>
        /// Kills the app
        /// </summary>
        /// <param name="app">App name</param>
        static void KillApp(string app)
        {
            Process[] myProcesses = Process.GetProcessesByName(app);

            foreach (Process myProcess in myProcesses)
            {
                // Every process with this name is killed, one after another.
                myProcess.Kill();
                // Waits up to sixty seconds (60 * 1000 ms) for each process to exit before moving
                // on to the next.
                myProcess.WaitForExit(60 * 1000);
            }
        }

        /// <summary>
        /// Runs an app
        /// </summary>
        /// <param name="workingDir">Working directory</param>
        /// <param name="app">App name</param>
        /// <param name="args">Arguments to pass</param>
        static void RunApp(string workingDir, string app, string args)
        {
            // Blocks until the launched program exits. The executable path is workingDir plus app,
            // not a PATH lookup, and with shell execute off a missing file throws.
            Process.Start(new ProcessStartInfo { WorkingDirectory = workingDir, FileName = Path.Combine(workingDir, app), Arguments = args, UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        ///     Check if ProFit is running
        /// </summary>
        /// <returns></returns>
        private static bool IsProFitRunning()
        {
            // True if any of the three host process names has at least one running instance.
            return IsRunning(new string[] { "ProFit.Host.Standalone", "ProFit.Host.Noah4Host", "ProFit.Host.PatientBase" });
        }

        /// <summary>
        ///     Check if process is running
        /// </summary>
        /// <param name="process">name of the process to check</param>
        /// <returns></returns>
        private static bool IsRunning(string process)
        {
            return Process.GetProcessesByName(process).Length > 0;
        }

        /// <summary>
        ///     Check if processes are running
        /// </summary>
        /// <param name="_processes">name of the processes to check for</param>
        /// <returns>True/false if any process is running</returns>
        private static bool IsRunning(string[] _processes)
        {
            bool isrunning = false;

            foreach (string target in _processes)
            {
                // Short-circuit OR: once a name matches, IsRunning is not called for the later
                // names. An empty array returns false.
                isrunning = isrunning || IsRunning(target);
            }

            return isrunning;
        }

        /// <summary>
        ///     Removes the Noah data from the registry
        /// </summary>
        private static void RemoveNoah()
        {
            // For each view, the product key is opened writable. A missing key makes stored null,
            // and the resulting NullReferenceException lands in the outer catch, skipping that
            // view.
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    {
                        using (RegistryKey stored = localMachineKey?.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit", true))
                        {
                            if (view == RegistryView.Registry64)
                            {
                                // Only in the 64-bit view is the host executable started from the
                                // InstallDir folder with the unregisterall argument, and RunApp
                                // waits for it to finish. If this throws, the outer catch also
                                // skips the Manufacturers deletion for that view.
                                RunApp(stored.GetValue("InstallDir").ToString(), "ProFit.Host.Noah4Host.exe", "unregisterall");
                            }

                            try
                            {
                                // DeleteSubKeyTree throws if Manufacturers is absent; the inner
                                // catch ignores that.
                                stored.DeleteSubKeyTree("Manufacturers");
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        ///     Gets guid of uninstall key from Zenrovio\ProFit registry key
        /// </summary>
        /// <param name="productkey">key to check for</param>
        /// <returns>guid of the uninstaller</returns>
        private static string GetUninstallKey(string productkey)
        {
            // Reads any value by name from the product key in the 64-bit view only and returns its
            // data as text. For example, UninstallKey.PB gives a GUID string and InstallDir gives
            // a folder path; null means the key or value is missing or the read failed.
            string uninstaller = null;

            try
            {
                using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // The key is opened with write access, and any exception during the open or
                    // the read is swallowed and gives null.
                    using (RegistryKey stored = localMachineKey?.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit", true))
                    {
                        uninstaller = stored?.GetValue(productkey)?.ToString();
                    }
                }
            }
            catch
            {
            }

            return uninstaller;
        }

        /// <summary>
        ///     Gets the path to an MSI for a specified product code
        /// </summary>
        /// <param name="guid">Product code</param>
        /// <returns>Path to an MSI</returns>
        private static string GetStoredMSI(string guid)
        {
            // MangleGuid runs outside any try, so a GUID not in the 36-character dashed form
            // (braces allowed) throws to the caller.
            string magGuid = MangleGuid(guid);
            var storedMSI = string.Empty;
            bool error = false;

            using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                try
                {
                    // S-1-5-18 is the LocalSystem SID, under which Windows Installer records
                    // per-machine installs. LocalPackage holds the path of the cached MSI copy.
                    using (RegistryKey productKey = localMachineKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\" + magGuid + @"\InstallProperties"))
                    {
                        // A key that exists but has no LocalPackage also throws on ToString and
                        // takes the same fallback path.
                        storedMSI = productKey.GetValue("LocalPackage").ToString();
                    }
                }
                catch
                {
                    // A missing key makes productKey null. The resulting exception marks the
                    // lookup for the other user SIDs below.
                    error = true;
                }

                if (error)
                {
                    try
                    {
                        // The fallback walks every SID subkey in registry order, including
                        // S-1-5-18 again.
                        using (RegistryKey userData = localMachineKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData"))
                        {
                            foreach (var sid in userData.GetSubKeyNames())
                            {
                                using (RegistryKey productKey = userData.OpenSubKey(sid + @"\Products\" + magGuid + @"\InstallProperties"))
                                {
                                    var localPackage = productKey?.GetValue("LocalPackage");
                                    if (localPackage != null)
                                    {
                                        storedMSI = localPackage.ToString();
                                        // Stops at the first SID that has the product, so a
                                        // product recorded for several users resolves to the first
                                        // SID enumerated.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // error finding the install
                    }
                }

                // An empty string means the package was found under no user SID.
                return storedMSI;
            }
        }

        /// <summary>
        ///     Unmangle a mangled guid to return a standard guid
        /// </summary>
        /// <param name="mangled">mangled string to unmangle</param>
        /// <returns>regular guid</returns>
        public static string UnmangleGuid(string mangled)
        {
            // Inverse of MangleGuid for a 32-character packed GUID: the first three groups are
            // reversed, the last two are pair-swapped, and dashes and braces are added. For
            // example, 87654321DCBA10FE32547698BADCFE10 becomes
            // {12345678-ABCD-EF01-2345-6789ABCDEF01}. Shorter input throws
            // ArgumentOutOfRangeException, characters past 32 are ignored, and letter case is
            // kept.
            var retVal = string.Empty;

            // this is the format of the guid
            //  11111111222233334444444444444444
            string part1 = mangled.Substring(0, 8);
            string part2 = mangled.Substring(8, 4);
            string part3 = mangled.Substring(12, 4);
            string part4 = mangled.Substring(16, 4);
            string part5 = mangled.Substring(20, 12);

            // reverse each part and swap pairs to form guid
            string reverse1 = ReverseStr(part1);
            string reverse2 = ReverseStr(part2);
            string reverse3 = ReverseStr(part3);
            // The last two groups keep each two-character pair in place but swap its characters,
            // so 3254 becomes 2345.
            string swap1 = ReversePairs(part4);
            string swap2 = ReversePairs(part5);

            retVal = "{" + reverse1 + "-" + reverse2 + "-" + reverse3 + "-" + swap1 + "-" + swap2 + "}";
            return retVal;
        }

        /// <summary>
        ///     Mangle a guid to the format needed by windows installer
        /// </summary>
        /// <param name="guid">guid to mangle</param>
        /// <returns>mangled guid</returns>
        public static string MangleGuid(string guid)
        {
            // Only braces are stripped; the dashes stay, which is why the offsets below step over
            // them at 9, 14, 19 and 24.
            guid = guid.Replace("{", "");
            guid = guid.Replace("}", "");

            var retVal = string.Empty;

            // Worked example: {12345678-ABCD-EF01-2345-6789ABCDEF01} gives 87654321 + DCBA + 10FE
            // + 3254 + 7698BADCFE10. That joins to 87654321DCBA10FE32547698BADCFE10, the packed
            // form used as the product's key name under UserData. Case is not changed.
            string part1 = guid.Substring(0, 8);
            string part2 = guid.Substring(9, 4);
            string part3 = guid.Substring(14, 4);
            string part4 = guid.Substring(19, 4);
            string part5 = guid.Substring(24, 12);

            // reverse each part to form a mangled guid
            string reverse1 = ReverseStr(part1);
            string reverse2 = ReverseStr(part2);
            string reverse3 = ReverseStr(part3);
            string swap1 = ReversePairs(part4);
            string swap2 = ReversePairs(part5);

            // The result has no separators and is 32 characters long for a well-formed GUID.
            retVal = reverse1 + reverse2 + reverse3 + swap1 + swap2;
            return retVal;
        }

        /// <summary>
        ///     Reverse the order of chars in a string
        /// </summary>
        /// <param name="str">String to reverse</param>
        /// <returns>Reversed string</returns>
        private static string ReverseStr(string str)
        {
            // Walks from the last index down, appending one character per pass: "abc" builds c,
            // cb, cba. An empty string returns empty.
            int x = str.Length;
            var rev = string.Empty;
            while (x > 0)
            {
                rev = rev + str.Substring(--x, 1);
            }

            return rev;
        }

        /// <summary>
        ///     Swaps pairs of chars in a string
        /// </summary>
        /// <param name="str">Source string</param>
        /// <returns>String with chars swapped in pairs</returns>
        private static string ReversePairs(string str)
        {
            // Steps two characters at a time and reverses each pair, so 6789AB becomes 7698BA. An
            // odd-length input throws on its final single character.
            var retVal = string.Empty;

            // get 2 char pair
            for (int count = 0; count < str.Length; count += 2)
            {
                // reverse char and tack onto retVal
                string reverse = ReverseStr(str.Substring(count, 2));
                retVal = retVal + reverse;
            }

            return retVal;
        }

        /// <summary>
        ///     Uninstalls the specified uninstall guid
        /// </summary>
        /// <param name="uninstaller">guid to uninstall</param>
        internal static void Uninstall(string uninstaller)
        {
            // get stored msi
            string storedMsi = GetStoredMSI(uninstaller);

            // run uninstall
            var ret = MsiInterop.MsiInstallProduct(storedMsi, "REMOVE=ALL");
            // A nonzero return is shown with the GUID. When no cached MSI was found, storedMsi is
            // an empty string and is passed to MsiInstallProduct as is.
            if (ret != 0)
            {
                // error uninstalling
                MessageBox.Show("Error Uninstalling: " + uninstaller);
            }
        }

        #endregion
    }
}

/*
 * Decides from feature XML whether an install step should run by testing the machine against check
 * elements. Check reads each Check child and filters it by its Platform attribute. It then runs a
 * test chosen by CheckType: file version, registry value, manufacturer, .NET, Add/Remove Programs,
 * command line, version or directory, and it combines the results. Installed looks up an uninstall
 * command for a feature and records it on the feature. The registry tests read HKLM in both the
 * 64-bit and the 32-bit views, and several tests consult the ProgramArgumentMode singleton for
 * command-line and machine state.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using ProFit.Setup.Translation;
using log4net;
using System.Globalization;

namespace ProFit.Setup.InstallProcess
{
    public class InstallCheck
    {
        private static ILog _log = LogManager.GetLogger(typeof(InstallCheck));

        private InstallCheck()
        {
        }

        /// <summary>
        /// Check to see if a Feature is Already Installed.  This will also add the UninstallInfo to the Feature node
        /// so we can create an uninstall command easily to be pass into an Exe installer in future updates.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public static bool Installed(XElement feature)
        {
            // Only the first InstallCheck is used. A feature counts as installed when
            // GetUninstallMSI returns a non-empty command; in that case UninstallCmd and
            // PreviouslyInstalled are set on the feature, and nothing is written otherwise.
            bool lInstalled = false;
            XElement checks = feature.Element("Checks");
            string uninstallCommand = string.Empty;

            if (checks != null && checks.Elements("InstallCheck").Any())
            {
                XElement check = checks.Elements("InstallCheck").First();

                if (check != null)
                {
                    string path = check.Attribute("CheckPath") == null ? string.Empty : check.Attribute("CheckPath").Value;
                    string product = check.Attribute("CheckItem") == null ? string.Empty : check.Attribute("CheckItem").Value;

                    uninstallCommand = UninstallItem.GetUninstallMSI(path, product);
                    lInstalled = !string.IsNullOrEmpty(uninstallCommand);

                    if (lInstalled)
                    {
                        PutAttribute(feature, "UninstallCmd", uninstallCommand);
                        PutAttribute(feature, "PreviouslyInstalled", lInstalled.ToString());
                    }
                }
            }

            return lInstalled;
        }

        /// <summary>
        /// Updates an existing attribute instead of adding a second one with the same name.
        /// </summary>
        private static void PutAttribute(XElement feature, string attribute, string val)
        {
            var att = feature.Attribute(attribute);
            if (att == null)
            {
                feature.Add(new XAttribute(attribute, val));
            }
            else
            {
                att.Value = val;
            }
        }

        /// <summary>
        /// "x64" passes only when PROCESSOR_ARCHITECTURE contains "64", and "x86" always returns
        /// false. "All" and any other value pass. The comparison with "All" is case-sensitive,
        /// while the other two ignore case.
        /// </summary>
        public static bool CheckPlatform(string platform)
        {
            bool ret = true;

            if (platform.Equals("All") == false)
            {
                string processorArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                if (platform.Equals("x64", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (processorArchitecture.Contains("64") == false)
                    {
                        return false;
                    }
                }
                else if (platform.Equals("x86", StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }

            return ret;
        }

        /// <summary>
        /// A null checks element gives true.
        /// </summary>
        public static bool Check(XElement checks)
        {
            bool install = true;

            if (checks != null)
            {
                // Passes counts only when its value is "All", ignoring case.
                bool passesAll = checks.Attribute("Passes") != null && checks.Attribute("Passes").Value.Equals("All",StringComparison.CurrentCultureIgnoreCase);
                var checkList = checks.Elements("Check");
                var ret = new System.Collections.Generic.List<bool>();

                foreach (XElement check in checkList)
                {
                    CheckType buffer = CheckType.Invalid;
                    string checkType = check.Attribute("CheckType") == null ? string.Empty : check.Attribute("CheckType").Value;
                    // The IsDefined lookup is case-sensitive, so CheckType must match an enum name
                    // exactly. A missing or unknown type stays Invalid, and its check records
                    // false.
                    if (Enum.IsDefined(typeof(CheckType), checkType))
                    {
                        buffer = (CheckType)Enum.Parse(typeof(CheckType), checkType, true);
                    }

                    // A present DisableWin10ARPCheck attribute must parse as true or false,
                    // otherwise Convert.ToBoolean throws out of Check.
                    bool disableWin10ARPCheck = check.Attribute("DisableWin10ARPCheck") != null && Convert.ToBoolean((check.Attribute("DisableWin10ARPCheck").Value), CultureInfo.InvariantCulture);
                    string path = check.Attribute("CheckPath") == null ? string.Empty : check.Attribute("CheckPath").Value;
                    string product = check.Attribute("CheckItem") == null ? string.Empty : check.Attribute("CheckItem").Value;
                    string checkValue = check.Attribute("CheckValue") == null ? string.Empty : check.Attribute("CheckValue").Value;
                    string checkElement = check.Attribute("CheckElement") == null ? string.Empty : check.Attribute("CheckElement").Value;
                    // install is overwritten for each check, so a platform mismatch records false
                    // for that check without running its test.
                    install = CheckPlatform(check.Attribute("Platform") == null ? "All" : check.Attribute("Platform").Value);

                    if (install)
                    {
                        switch (buffer)
                        {
                            case CheckType.FILE:
                                install = InstallIfRequired(path, product, checkValue);
                                break;
                            case CheckType.REG:
                                install = InstallIfRequired(path, product, checkValue, "");
                                break;
                            case CheckType.Manufacturer:
                                install = CheckManufacturersConfig(checkElement, checkValue);
                                break;
                            case CheckType.NetCheck:
                                install = NETCheck(path, product);
                                break;
                            case CheckType.ARPCheck:
                                install = ARPCheck(path, disableWin10ARPCheck);
                                break;
                            case CheckType.CommandLine:
                                install = CommandLine(checkValue);
                                break;
                            case CheckType.Version:
                                install = Version(check);
                                break;
                            case CheckType.DirCheck:
                                // DirCheck passes only when the path does not exist.
                                install = !Path.Exists(path);
                                break;
                            default:
                                install = false;
                                break;
                        }
                    }

                     ret.Add(install);
                }

                // install already holds the last check's result. In either branch the outcome is
                // true only when every entry in ret is true, and with no Check elements it stays
                // true.
                if (passesAll)
                {
                    foreach (bool val in ret)
                    {
                        install = install && val;
                    }
                }
                else
                {
                    foreach (bool val in ret)
                    {
                        if (!val)
                        {
                            install = false;
                            break;
                        }
                    }
                }
            }

            return install;
        }

        /// <summary>
        /// For one specific element name, a non-empty manufacturer override argument decides alone
        /// by exact comparison. Otherwise the check passes when any Manufacturer in
        /// Manufacturers.config, in the current directory, has a child of that name equal to
        /// checkValue, ignoring case. If not, and the element is not TargetAudience, a registry key
        /// named after checkValue is looked for in both views.
        /// </summary>
        public static bool CheckManufacturersConfig(string element, string checkValue)
        {
            var val = false;
            string args = ProgramArgumentMode.Instance.ManufacturerOverrideArgument();
            if (element.Equals("Noah") && !string.IsNullOrEmpty(args))
            {
                return args == checkValue;
            }

            // Convert.ToBoolean on the match count is true for any non-zero count.
            val = Convert.ToBoolean(XDocument.Load(Path.Combine(Environment.CurrentDirectory, "Manufacturers.config")).Descendants("Manufacturer").Where(mfg => mfg.Element(element).Value.Equals(checkValue, StringComparison.InvariantCultureIgnoreCase)).Select(mfg => true).Count());

            if (!val && !element.Equals("TargetAudience", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Spaces and hyphens are removed to form the key name, e.g. "Ab - Cd" becomes
                    // "AbCd".
                    var mfg = checkValue.Replace(" ", "");
                    mfg = mfg.Replace("-", "");

                    _log.Debug("--- Looking for MFG: " + mfg);

                    // A key found in either view sets val. A registry exception is swallowed and
                    // leaves val as it was.
                    RegistryView[] registryViews = new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 };
                    foreach (RegistryView registryView in registryViews)
                    {
                        using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                        {
                            using (var sk = baseKey?.OpenSubKey("SOFTWARE\\Zenrovio\\ProFit\\Manufacturers\\" + mfg))
                            {
                                if (sk != null)
                                {
                                    _log.Debug("--- Found MFG Installed: " + checkValue);
                                    val = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return val;
        }


        /// <summary>
        /// Performs special .NET code that IF W hWv is 6.1 or higher (Win7) we won't allow 3.5 to install. The VersionChecker component will not work back then.
        /// </summary>
        /// <returns>True if not Win7, or if .Net version is missing. False IF Win7 and .NET 3.5</returns>
        private static bool NETCheck(string itemName, string version)
        {
            // Check passes CheckPath as itemName and CheckItem as version. The OS version comes
            // from the CurrentVersion string, e.g. "6.1". A requested version at or below 3.5 on
            // OS version 6.1 or later returns false; any other case defers to ARPCheck on
            // itemName.
            bool returnBoolean = true;
            using (Microsoft.Win32.RegistryKey osKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
            {
                double currentVersion = Convert.ToDouble((string)osKey.GetValue("CurrentVersion"), CultureInfo.InvariantCulture);

                if (Convert.ToDouble(version, CultureInfo.InvariantCulture) <= 3.5 && currentVersion >= 6.1)
                {
                    returnBoolean = false;
                }
                else
                {
                    returnBoolean = ARPCheck(itemName);
                }

                return returnBoolean;
            }
        }

        /// <summary>
        /// The check matters only while the user is modifying the install. Then it adds
        /// SameVersion="True" to the check's grandparent element, and it returns false when
        /// CheckValue is "SkipSame", ignoring case. In every other case it returns true.
        /// </summary>
        public static bool Version(XElement item)
        {
            bool install = true;
            var user = item.Attribute("CheckValue") == null ? string.Empty : item.Attribute("CheckValue").Value;

            if (ProgramArgumentMode.Instance.UserIsModifyingTheInstall())
            {
                if (user.Equals("SkipSame", StringComparison.InvariantCultureIgnoreCase))
                {
                    install = false;
                }
                item.Parent.Parent.Add(new XAttribute("SameVersion", true.ToString()));
            }

            return install;
        }

        public static bool CommandLine(string value)
        {
            return ProgramArgumentMode.Instance.CheckCommandLine(value);
        }

        /// <summary>
        /// For a GUID, a known MSI product state decides the result: Default returns false, and any
        /// other known state returns true. An Unknown state returns true when
        /// SkipWin10ARPSecondCheck is set on Windows 10 or later; otherwise it falls through to the
        /// registry scan. A name that is not a GUID always goes to the scan.
        /// </summary>
        public static bool ARPCheck(string displayName, bool SkipWin10ARPSecondCheck = false)
        {
            if (IsValidGUID(displayName))
            {
                var currentState = MsiInterop.MsiQueryProductState(displayName);

                if (currentState != MsiInstallState.Unknown)
                {
                    return (currentState != MsiInstallState.Default);
                }
                else if (SkipWin10ARPSecondCheck && ProgramArgumentMode.Instance.OSBuild >= WindowsOperatingSystemBuild.Windows10)
                {
                    return (currentState != MsiInstallState.Default);
                }
            }

            _log.Debug("---Double Checking ARP for " + displayName);

            bool goodToInstall = true;
            //http://stackoverflow.com/a/9079538/3111
            //Standard =CurrentVersion\Uninstall
            //ODB = Microsoft\Windows\CurrentVersion\Uninstall
            //Wow6432Node = SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall

            string adds = @"SOFTWARE" + Path.DirectorySeparatorChar + @"Microsoft" + Path.DirectorySeparatorChar + "Windows" + Path.DirectorySeparatorChar + "CurrentVersion" + Path.DirectorySeparatorChar + "Uninstall";

            // The Uninstall path is built with Path.DirectorySeparatorChar, which is a backslash
            // on Windows and so matches registry path syntax there.
            RegistryView[] registryViews = new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32};
            foreach (RegistryView registryView in registryViews)
            {
                using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (var keyNode = baseKey?.OpenSubKey(adds))
                    {
                        var programs = keyNode.GetSubKeyNames();
                        // An exact subkey match skips the substring scan for this view. The other
                        // view is still scanned, although the result is already false.
                        if (programs.Contains(displayName))
                        {
                            _log.Debug("---" + displayName + " was found in Add/Remove Programs.");
                            goodToInstall = false;
                            continue;
                        }

                        // Substring match, e.g. the name "Foo" matches a subkey "Foo Tools".
                        foreach (string program in programs)
                        {
                            if (program.Contains(displayName))
                            {
                                _log.Debug("---" + program + " was found in Add/Remove Programs.");
                                goodToInstall = false;
                                break;
                            }
                        }
                    }
                }
            }

            if (goodToInstall)
            {
                _log.Debug("---" + displayName + " was NOT found in Add/Remove Programs.");
            }

            return goodToInstall;
        }

        /// <summary>
        /// Handles FILE checks. [PROGRAMFILES] is replaced with the program files directory. A
        /// negative version means install only when the file is missing. Otherwise the item
        /// installs unless the file exists with a product major version at or above the required
        /// one, and on a server the required version is forced to 10. E.g. with 12 required and 11
        /// found, a workstation installs but a server skips, since 11 &gt;= 10. A missing file that
        /// throws FileNotFoundException leaves install true.
        /// </summary>
        private static bool InstallIfRequired(string path, string product, string stVersion)
        {
            bool install = true;
            string fullPath = string.Empty;

            if (path.Contains("[PROGRAMFILES]"))
            {
                fullPath = path.Replace("[PROGRAMFILES]", AppSettings.GetProgramFilesDirectory());
            }
            else
            {
                fullPath = path;
            }

            int version = Convert.ToInt32(stVersion, CultureInfo.InvariantCulture);
            bool isServer = ProgramArgumentMode.Instance.IsServer;

            string fileName = Path.Combine(fullPath, product);
            FileInfo fi = new FileInfo(fileName);

            try
            {
                if (version < 0)
                {
                    install = !fi.Exists;
                }
                else
                {
                    //DriverForge goes to V11 I believe. So sticking at 10 for them.
                    // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724832(v=vs.85).aspx
                    // http://stackoverflow.com/a/45281
                    // http://stackoverflow.com/questions/990363/is-there-a-c-sharp-equivalent-of-getmajorversion-in-java

                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(fileName);
                    int pMajor = fvi.ProductMajorPart;
                    if (isServer)
                    {
                        _log.Info("We are on a Server");
                        version = 10;
                    }

                    _log.Debug("---Found version " + pMajor + " Checking vs: " + version);

                    if (fi.Exists && fvi.ProductMajorPart >= version)
                    {
                        install = false;
                    }
                }
            }
            catch (FileNotFoundException) { }

            return install;
        }

        /// <summary>
        /// Accepts 8-4-4-4-12 hex digit groups. The opening and closing braces are each optional on
        /// their own, so a single brace also matches.
        /// </summary>
        private static bool IsValidGUID(String GUIDCheck)
        {
            if (String.IsNullOrEmpty(GUIDCheck))
            {
                return false;
            }

            string pattern = "^(\\{{0,1}([0-9a-fA-F]){8}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){12}\\}{0,1})$";
            Regex reg = new Regex(pattern);
            return (reg.IsMatch(GUIDCheck));
        }


        /// <summary>
        /// Checks a registry value against an expected value or version.
        /// </summary>
        /// <param name="key">The registry key path.</param>
        /// <param name="element">The registry value name.</param>
        /// <param name="checkValue">The expected value or the newest version.</param>
        /// <param name="product">Unused.</param>
        /// <returns></returns>
        private static bool InstallIfRequired(string key, string element, string checkValue, string product)
        {
            // Reads the value from the 64-bit view and falls back to the 32-bit view. When
            // checkValue has no dot or comma, the result is true only on an exact string match and
            // false when no value exists. Otherwise both values are compared as versions, and
            // install is true only when the found version is lower. Commas are first turned into
            // dots when no dot is present, and a found value holding both returns true. E.g. found
            // "2.5" and expected "2.10" gives 2.5 < 2.10, so true.
            bool install = false;
            try
            {
                _log.Debug("Reading key: " + key + " element: " + element);

                var val = ReadRegistryValue(RegistryView.Registry64, key, element) 
                    ?? ReadRegistryValue(RegistryView.Registry32, key, element);

                _log.Debug("---Found value: " + val + " Checking against: " + checkValue);

                if (!checkValue.Contains('.') && !checkValue.Contains(','))
                {
                    install = val?.Equals(checkValue) ?? false;
                }
                else
                {
                    if (!val.Contains('.') && val.Contains(','))
                    {
                        val = val.Replace(',', '.');
                    }
                    else if (val.Contains('.') && val.Contains(','))
                    {
                        return true;
                    }

                    if (!checkValue.Contains('.') && checkValue.Contains(','))
                    {
                        checkValue = checkValue.Replace(',', '.');
                    }

                    // https://msdn.microsoft.com/en-us/library/system.version.compareto.aspx
                    Version v = new Version(val);
                    Version v2 = new Version(checkValue);

                    // Equal or newer found versions mean no install.
                    switch (v.CompareTo(v2))
                    {
                        case 0:
                        case 1:
                            install = false;
                            break;
                        case -1:
                            install = true;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Reached, for example, when no value exists in version mode, because val.Contains
                // fails on null. That case gives true, while the exact-match mode gives false.
                _log.Debug("No value found.");
                if (!checkValue.Contains('.') && !checkValue.Contains(','))
                {
                    install = false;
                }
                else
                {
                    install = true;
                }
            }

            return install;
        }

        /// <summary>
        /// Returns null when the key or the value is missing in this view, so the caller can try
        /// the other view.
        /// </summary>
        private static string ReadRegistryValue(RegistryView registryView, string key, string element)
        {
            using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            {
                using (var sk = baseKey?.OpenSubKey(key))
                {
                    return sk?.GetValue(element)?.ToString();
                }
            }
        }

        /// <summary>
        /// CheckType attribute text must equal one of these names exactly to select a test.
        /// </summary>
        private enum CheckType
        {
            Invalid = 0,
            REG = 1,
            FILE = 2,
            NetCheck = 3,
            ARPCheck = 4,
            Manufacturer = 5,
            CommandLine = 6,
            Version = 7,
            DirCheck = 8
        }

    }
}

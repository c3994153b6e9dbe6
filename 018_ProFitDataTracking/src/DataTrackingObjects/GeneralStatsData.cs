/*
 * Gathers a workstation snapshot for usage statistics. The constructor reads each hardware,
 * screen, runtime, browser and account value once, through the environment, WPF, Windows Forms
 * screens, WMI and the registry. Afterwards the caller fills the remaining values and calls
 * SetActiveOfficeSystem and SetActiveOfficeSystemMode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using ProFit.OfficeSystem;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// Snapshot of this workstation's usage statistics. The constructor reads the hardware, screen,
    /// browser and runtime values; the caller sets version, updater, preferences, programmer and
    /// module values and the active office system.
    /// </summary>
    public class GeneralStatsData : IGeneralStatsData
    {
        /// <summary>
        /// Reads the workstation values; hasTouchInput is what the main window saw.
        /// </summary>
        public GeneralStatsData(bool hasTouchInput)
        {
            // Caller-filled strings start empty, so they are never null unless a caller sets null.
            InspireVersion = string.Empty;
            UpdaterGUID = string.Empty;
            UserPreferences = string.Empty;
            ProgrammerNames = string.Empty;
            ModulesInstalled = string.Empty;
            OfficeSystem = string.Empty;
            ActiveOfficeSystem = string.Empty;
            ActiveOfficeSystemMode = string.Empty;
            MachineName = Environment.MachineName;
            // Flags here and for admin status are stored as "True" or "False" through the
            // invariant culture.
            SupportsTouch = hasTouchInput.ToString(CultureInfo.InvariantCulture);
            OSBitWidth = (short)(Environment.Is64BitOperatingSystem ? 64 : 32);
            HighestDotNetVersion = RuntimeInformation.FrameworkDescription;
            // The rendering tier sits in the high word of RenderCapability.Tier; shifting by 16
            // gives 0, 1 or 2, so 0x00020000 becomes 2.
            GraphicsTier = (byte)(RenderCapability.Tier >> 16);
            ScreenCount = (byte)System.Windows.Forms.Screen.AllScreens.Length;
            PrimaryScreenResolutionWidth = (short)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            PrimaryScreenResolutionHeight = (short)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            // The cast drops the fraction of the message font size: 12.0 gives 12 and 9.75 gives
            // 9.
            FontSize = (short)SystemFonts.MessageFontSize;
            // Each call runs its own WMI query; two processors give both names separated by ", ",
            // and a failed query gives an empty value.
            CPUName = QueryWmi("SELECT Name FROM Win32_Processor", "Name");
            CpuSpeeds = QueryWmi("SELECT MaxClockSpeed FROM Win32_Processor", "MaxClockSpeed");
            VideoCards = QueryWmi("SELECT Name FROM Win32_VideoController", "Name");
            ChassisTypes = QueryWmi("SELECT ChassisTypes FROM Win32_SystemEnclosure", "ChassisTypes");
            // Registry.GetValue gives null for a missing key and the empty default for a missing
            // value, so either way BrowserName is empty.
            BrowserName = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", "ProgId", string.Empty)?.ToString() ?? string.Empty;
            BrowserVersion = string.Empty;
            CurrentUserAdminStatus = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator).ToString(CultureInfo.InvariantCulture);
        }

        public string InspireVersion { get; set; }

        public bool IsUpdaterInstalled { get; set; }

        public bool IsUpdaterOn { get; set; }

        public string UpdaterGUID { get; set; }

        public string UserPreferences { get; set; }

        public string ProgrammerNames { get; set; }

        public string MachineName { get; private set; }

        public string OfficeSystem { get; private set; }

        public string ActiveOfficeSystem { get; private set; }

        public string ActiveOfficeSystemMode { get; private set; }

        public string CpuSpeeds { get; private set; }

        public string CPUName { get; private set; }

        public byte GraphicsTier { get; private set; }

        public string HighestDotNetVersion { get; private set; }

        public byte ScreenCount { get; private set; }

        public short PrimaryScreenResolutionWidth { get; private set; }

        public short PrimaryScreenResolutionHeight { get; private set; }

        public string SupportsTouch { get; private set; }

        public string VideoCards { get; private set; }

        public short OSBitWidth { get; private set; }

        public string ChassisTypes { get; private set; }

        public short FontSize { get; private set; }

        public string BrowserName { get; private set; }

        public string BrowserVersion { get; private set; }

        public string ModulesInstalled { get; set; }

        public string CurrentUserAdminStatus { get; private set; }

        /// <summary>
        /// The office system the application runs under, and whether it was launched standalone.
        /// </summary>
        public void SetActiveOfficeSystem(OfficeSystemName officeSystemName, bool isLaunchedAsStandalone)
        {
            // OfficeSystem always holds the name; ActiveOfficeSystem is "Standalone" for a
            // standalone launch and otherwise the same name.
            OfficeSystem = (string)officeSystemName;
            ActiveOfficeSystem = isLaunchedAsStandalone ? "Standalone" : (string)officeSystemName;
        }

        public void SetActiveOfficeSystemMode(bool isInOfflineMode)
        {
            ActiveOfficeSystemMode = isInOfflineMode ? "Offline" : "Online";
        }

        /// <summary>
        /// The values of one WMI property over all results, comma separated; empty where the
        /// query fails.
        /// </summary>
        private static string QueryWmi(string query, string propertyName)
        {
            List<string> values = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                using (var resultCollection = searcher.Get())
                {
                    foreach (var match in resultCollection)
                    {
                        object value = match.GetPropertyValue(propertyName);
                        // An array property is joined with spaces within one result, and results
                        // are joined with ", ". So enclosures reporting {3} and {9, 10} give "3, 9
                        // 10". A null value adds an empty entry.
                        values.Add(value is Array array ? string.Join(" ", array.Cast<object>()) : Convert.ToString(value, CultureInfo.InvariantCulture));
                        // Each result object is disposed right after its value is read.
                        match.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                // Statistics are best effort; a failed query leaves the value empty.
            }
            // Values read before a failure are kept, so a query failing partway returns the
            // entries gathered so far.
            return string.Join(", ", values);
        }
    }
}

using Microsoft.Win32;
using System;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Management;
using Newtonsoft.Json;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// contains information about this dev machine
    /// </summary>
    public class ComputerData
    {
        /// <summary>
        /// bool for if this machine is part of the zenrovio machine farm
        /// </summary>
        public bool IsZenrovioMachine { get; set; }

        /// <summary>
        /// Manufacturer of this computer
        /// </summary>
        public string ComputerManufacturer { get; set; }

        /// <summary>
        /// Model of this computer
        /// </summary>
        public string ComputerModel { get; set; }

        /// <summary>
        /// the number of proccessors of this computer
        /// </summary>
        public string ComputerNumberofProcessors { get; set; }

        /// <summary>
        /// the memory of this computer
        /// </summary>
        public string ComputerTotalPhysicalMemory { get; set; }

        /// <summary>
        /// the name of the OS
        /// </summary>
        public string OSName { get; set; }

        /// <summary>
        /// the language of the OS
        /// </summary>
        public string OsLanguage { get; set; }

        /// <summary>
        /// the locale of the OS
        /// </summary>
        public string OSLocale { get; set; }

        /// <summary>
        /// the version of the OS
        /// </summary>
        public string OSVersion { get; set; }

        /// <summary>
        /// the OS Product ID
        /// </summary>
        public string OSProductID { get; set; }

        /// <summary>
        /// the service pack major verison of the OS
        /// </summary>
        public string OSServicePackMajorVersion { get; set; }

        /// <summary>
        /// the service pack minor verison of the OS
        /// </summary>
        public string OSServicePackMinorVersion { get; set; }

        /// <summary>
        /// the internal IP of this machine
        /// </summary>
        public string IpAddressInternal { get; set; }

        /// <summary>
        /// the external IP of this machine
        /// </summary>
        public string IPAddressExternal { get; set; }

        /// <summary>
        /// the current time zone this machine is in
        /// </summary>
        public string CurrentTimeZone { get; set; }

        /// <summary>
        /// bool for if the time is daylight savings currently
        /// </summary>
        public bool DaylightSavingsInEffect { get; set; }

        /// <summary>
        /// the name of the application we are logging for
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// the version of the application we are loggin for
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// the version of the data tracking DLL
        /// </summary>
        public string DataTrackingVersion { get; private set; }

        /// <summary>
        /// the version of the dot net runtime this application is running against
        /// </summary>
        public string RuntimeVersion { get; private set; }

        /// <summary>
        /// the GUI of the updater that installed ProFIT
        /// </summary>
        public string UpdaterGUID { get; set; }

        /// <summary>
        /// the target audience of this machine or NULL if not target audience
        /// </summary>
        public string TargetAudience { get; set; }

        /// <summary>
        /// the locale the inspire proxy is using for scaling or an empty string if it is set to "Default"
        /// </summary>
        public string InspireLocale { get; set; }

        /// <summary>
        /// constructor.  This will fill in most of the variables except those that need to be queried over the network
        /// </summary>
        public ComputerData()
        {
            // This runs a WMI query from inside the constructor, so creating an instance is not
            // free.
            IsZenrovioMachine = DetermineZenrovioMachine();
            ComputerManufacturer = string.Empty;
            ComputerNumberofProcessors = string.Empty;
            ComputerTotalPhysicalMemory = string.Empty;
            OSName = string.Empty;
            OsLanguage = string.Empty;
            OSLocale = string.Empty;
            OSProductID = string.Empty;
            OSServicePackMajorVersion = string.Empty;
            OSServicePackMinorVersion = string.Empty;
            // The network and WMI fields stay empty until GetComputerDetails is called.
            IpAddressInternal = string.Empty;
            IPAddressExternal = string.Empty;
            CurrentTimeZone = TimeZoneInfo.Local.StandardName;
            DaylightSavingsInEffect = TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now);
            DataTrackingVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(); ;
            RuntimeVersion = GetRuntimeVersion();
            OSVersion = System.Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// gets the WMI details for this machine
        /// </summary>
        /// <remarks>
        /// This can take a bit
        /// </remarks>
        public void GetComputerDetails()
        {

           
            // Only the first IPv4 address is kept. If the host has none, IpAddressInternal stays
            // empty.
            foreach (IPAddress i in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (i.AddressFamily == AddressFamily.InterNetwork)
                {
                    IpAddressInternal = i.ToString();
                    break;
                }
            }

            // Total installed memory in bytes, summed over every memory module.
            double sumOfBytes = 0;
            using (var searcher = new ManagementObjectSearcher("select * from Win32_PhysicalMemory"))
            using (var resultCollection = searcher.Get())
            {
                foreach (var match in resultCollection)
                {
                    sumOfBytes += Convert.ToDouble(match.GetPropertyValue("Capacity"), CultureInfo.InvariantCulture);
                    match.Dispose();
                }
            }
            ComputerTotalPhysicalMemory = sumOfBytes.ToString(CultureInfo.InvariantCulture);

            int processorCount = System.Environment.ProcessorCount;
            ComputerNumberofProcessors = processorCount.ToString(CultureInfo.InvariantCulture);

            using (var searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
            using (var resultCollection = searcher.Get())
            {
                foreach (var match in resultCollection)
                {
                    // ComputerModel is never initialised, so it starts as null; IsNullOrEmpty
                    // covers that, and only the first result fills both fields.
                    if (string.IsNullOrEmpty(ComputerManufacturer) || string.IsNullOrEmpty(ComputerModel))
                    {
                        ComputerManufacturer = match.GetPropertyValue("Manufacturer").ToString();
                        ComputerModel = match.GetPropertyValue("Model").ToString();
                    }
                    match.Dispose();
                }
            }

            using (var querySearcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            using (ManagementObjectCollection operatingSystemMachineCollection = querySearcher.Get())
            {
                foreach (var match in operatingSystemMachineCollection)
                {
                    // Only the first operating system entry is used.
                    if (string.IsNullOrEmpty(OSName))
                    {
                        OSName = match.GetPropertyValue("Caption").ToString();
                        OsLanguage = match.GetPropertyValue("OSLanguage").ToString();
                        OSLocale = match.GetPropertyValue("Locale").ToString();

                        // At this point, we do not need the minor version (for example, 32-bit and 64-bit for Windows 10 11H22). 
                        // In addition, it was complicated to retrieve minor version.
                        // Make the version down to the major version.
                        var osReleaseMajorVersionTag = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", string.Empty)?.ToString();
                        var osVersionTag = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion", string.Empty)?.ToString();
                        // A missing registry value becomes an empty piece, since null concatenates
                        // as empty; the result looks like "ReleaseId - DisplayVersion".
                        OSProductID = osReleaseMajorVersionTag + " - " + osVersionTag; 

                        OSServicePackMajorVersion = match.GetPropertyValue("ServicePackMajorVersion").ToString();
                        OSServicePackMinorVersion = match.GetPropertyValue("ServicePackMinorVersion").ToString();
                    }
                    match.Dispose();
                }
            }
        }

        /// <summary>
        /// gets the version number of the runtime this is running in
        /// </summary>
        /// <returns>
        /// the version string of the runtime, ex: v4.0.30319
        /// </returns>
        public string GetRuntimeVersion()
        {
                 return RuntimeEnvironment.GetSystemVersion();
        }

        /// <summary>
        /// WMI query to see if this machine is part of Zenrovio's data center
        /// </summary>
        /// <returns>
        /// bool for if the domain of this machine matches one of the known data center domains
        ///</returns>
        private static bool DetermineZenrovioMachine()
        {
            // Returns true only for domain-joined machines whose domain equals one of two fixed
            // names, compared without regard to case.
            string regex = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Win32_ComputerSystem.Name='{0}'", Environment.MachineName);
            using (var mo = new System.Management.ManagementObject(regex))
            {
                mo.Get();

                if ((bool)mo["PartOfDomain"] == false)
                {
                    return false;
                }

                string domain = mo["Domain"].ToString();


                return (string.Equals(domain, "fleet.corp.example", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(domain, "lab.office.example", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// gets the service pack lvel if it is there
        /// </summary>
        /// <param name="dotNetVersionKey">the value to get the SP from</param>
        /// <returns>
        /// a string with the service pack level if one is found.  null otherwise
        /// </returns>
        private string GetServicePackLevel(RegistryKey dotNetVersionKey)
        {
            object value = dotNetVersionKey.GetValue("SP");
            if (value != null)
            {
                int level = (int)value;
                if (level > 0)
                {
                    return (" SP" + level.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
           
            return null;
        }
    }

}

using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
    /// <summary>
    /// Information about a <see cref="IBluetoothLowEnergyProgrammer"/>
    /// when used as a <see cref="IFirmwareUpdatablePhysicalProgrammerInformation"/>
    /// </summary>
    public abstract class NoahlinkWirelessProgrammerInformationBase : PhysicalProgrammerInformation, IFirmwareUpdatablePhysicalProgrammerInformation
    {
        /// <summary>
        /// Constructs the programmer information
        /// </summary>
        /// <param name="programmer"><inheritdoc /></param>
        /// <param name="runtimeConfiguration"><inheritdoc /></param>
        protected NoahlinkWirelessProgrammerInformationBase(IProgrammer programmer, IProgrammerDiscovery? discovery = null, IProgrammerRuntimeConfiguration? runtimeConfiguration = null) : base(programmer, runtimeConfiguration, discovery)
        {
        }

        /// <see cref="IProgrammerInformation.SerializedProgrammer"/>
        public NoahlinkWirelessProgrammerInformationBase(string serializedProgrammer, 
            ProgrammerHardwareDetector detector, 
            IProgrammerDiscovery? discovery = null, 
            IProgrammerRuntimeConfiguration? runtimeConfiguration = null) : base(serializedProgrammer, detector, runtimeConfiguration, discovery)
        {
        }

        /// <summary>
        /// Indicates if a firmware update for the programmer is available
        /// </summary>
        public bool IsFirmwareUpdateAvailable {
            // Reading this before RetrieveFirmwareUpdateInformationAsync has finished throws
            // rather than returning false.
            get => _isFirmwareUpdateAvailable ?? throw new InvalidOperationException(nameof(IsFirmwareUpdateAvailable) + " not initialized; initialize via " + nameof(RetrieveFirmwareUpdateInformationAsync) + ".");
            private set => _isFirmwareUpdateAvailable = value;
        }

        /// <summary>
        /// Information needed to perform firmware update if available
        /// </summary>
        /// <remarks>
        /// First item - Firmware version available for update. Only valid if <see cref="IsFirmwareUpdateAvailable"/> is true.
        /// Second item - Download page location. Only valid if <see cref="IsFirmwareUpdateAvailable"/> is true.
        /// </remarks>
        public (string? firmwareUpdateVersionAvailable, string? firmwareDownloadPageLocation) FirmwareUpdateInformation { get;  private set; } = (null, null);
        private bool? _isFirmwareUpdateAvailable;
        private const string VERSION_NUMBER = "VersionNumber";
        private const string MAJOR = "Major";
        private const string MINOR = "Minor";
        private const string FIRMWARE = "Firmware";
        private const string LATEST_VERSION = "LatestVersion";
        private const string DOWNLOAD_PAGE_LOCATION = "DownloadPageLocation";
        private readonly string _firmwareVersionsUrl = "https://himsafiles.com/DataStandards/DataStandards/HIMSAProductVersions/HIMSAProductVersions.xml";
        private readonly string _firmwareVersionsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenrovio", "ProFit", "ProgrammerFirmwareVersions");
        /// <summary>
        /// The cache file name comes from the NoahlinkWireless type for every subclass. Wireless 2
        /// therefore shares the same file and filters it by its own ProgrammerType below.
        /// </summary>
        private readonly string _firmwareVersionFileName = (string)ProgrammerType.NoahlinkWireless + ".xml";
        /// <summary>
        /// Retrieves firmware update information if in the <see cref="IsFirmwareUpdateAvailable"/> is Null.
        /// </summary>
        /// <remarks>
        /// Calls web to get latest firmware version information from the web (himsafiles.com).
        /// The xml is saved to a file in C:\ProgramData\Zenrovio\ProFit\ProgrammerFirmwareVersions
        /// Once <see cref="IsFirmwareUpdateAvailable"/> is non-null information is assumed to exist and is not re-retrieved.
        /// Sets information in this object.
        /// </remarks>
        public async Task RetrieveFirmwareUpdateInformationAsync()
        {
            // Once a result is stored, whether true or false, it is never fetched again for this
            // instance.
            if(_isFirmwareUpdateAvailable != null)
                return;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // A failed HTTP status is not an error here. It leaves any earlier cached file
                    // in place, and the parse below reads that file.
                    var httpResponse = await httpClient.GetAsync(_firmwareVersionsUrl).ConfigureAwait(false);
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        var xmlContent = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var firmwareVersionFileInfo = new FileInfo(Path.Combine(_firmwareVersionsPath, _firmwareVersionFileName));
                        firmwareVersionFileInfo.Directory?.Create();
                        File.WriteAllText(firmwareVersionFileInfo.FullName, xmlContent);
                    }
                };
                BasicLogManager.GetLogger(GetType()).Info(DisplayName + " FW version: " + FirmwareVersion);
                // The file is parsed even when the download failed, so an older cached copy is
                // still used. If no file exists, Load throws and the catch records no update.
                var versions = XElement.Load(Path.Combine(_firmwareVersionsPath, _firmwareVersionFileName)).Descendants(ProgrammerType.ToString()).Select(x => x.Element(FIRMWARE)).Select(x => x.Element(LATEST_VERSION));
                var version = versions.Select(x  => x.Element(VERSION_NUMBER));
                // If no element is found, FirstOrDefault gives 0, so the web version becomes 0.0
                // and no update is reported.
                var major = version.Select(x => (int)x.Element(MAJOR)).FirstOrDefault();
                var minor = version.Select(x => (int)x.Element(MINOR)).FirstOrDefault();
                var webVersion = new Version(major, minor);
                // This throws if FirmwareVersion is null or not in a form Version can parse. The
                // catch then treats that as no update.
                var currentFirmwareVersion = new Version(FirmwareVersion);
                // Only major.minor is compared. For example, a web version of 2.1 beats a current
                // version of 2.0.5, but 2.0 does not beat 2.0.5, because Version treats the
                // missing parts as smaller.
                if (webVersion > currentFirmwareVersion)
                {
                    var downloadPageLocation = versions.Select(x => (string)x.Element(DOWNLOAD_PAGE_LOCATION)).First();
                    // A newer version with no download page still counts as no update, but its
                    // version is kept in FirmwareUpdateInformation.
                    IsFirmwareUpdateAvailable = !string.IsNullOrWhiteSpace(downloadPageLocation);
                    FirmwareUpdateInformation = (webVersion.ToString(), downloadPageLocation);
                    return;
                }
            }
            catch (Exception e)
            {
                // Every failure, including network, file and parse errors, is logged at Info and
                // then falls through to a result of false.
                BasicLogManager.GetLogger(GetType()).Info("Failed to retrieve firmware information for " + DisplayName + ".", e);
            }
            IsFirmwareUpdateAvailable = false;
        }
    }
}

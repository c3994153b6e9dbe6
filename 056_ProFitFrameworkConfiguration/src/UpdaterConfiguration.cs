using System;
using System.Configuration;
using System.IO;
using System.Security.Principal;
using ProFit.Framework.Components;

namespace ProFit.Framework.Configuration
{
    /// <summary>
    /// Static facade over one lazily loaded UpdaterPersistedSettings; every setter writes the whole
    /// settings file at once, so setting several values in a row saves the file once per value.
    /// </summary>
    public static class UpdaterConfiguration
    {
        #region Fields (12)

        /// <summary>
        /// Under CommonApplicationData, so all users of the machine share one updater settings file
        /// and one downloads folder.
        /// </summary>
        public static readonly string ConfigurationBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ProFit Updater");
        public static readonly string DefaultDownloadDirectory = Path.Combine(ConfigurationBasePath, "downloads");
        public static readonly string SettingsLocation = Path.Combine(ConfigurationBasePath, "UpdaterSettings.config");
        /// <summary>
        /// Resolved once, when the class is first used, so a later change of UI language does not
        /// change this name.
        /// </summary>
        public static readonly string UpdaterName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UPDATER_NAME);
        private static readonly string DisableUpdaterFile = Path.Combine(ConfigurationBasePath, "DisableProFitUpdater.txt");
        private static UpdaterPersistedSettings _persistedSettings;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Discards the cached settings and rereads the file, picking up changes another process
        /// saved since the first load.
        /// </summary>
        public static void Reload()
        {
            _persistedSettings = UpdaterPersistedSettings.Load(SettingsLocation);
        }
        /// <summary>
        /// Checked on every call rather than cached, so creating or deleting the marker file takes
        /// effect without a restart.
        /// </summary>
        public static bool UpdaterDisabledForThisMachine()
        {
            // Updater is disabled when "DisableProFitUpdater.txt" exists in C:\ProgramData\ProFit Updater folder.
            // This is not a documented feature and clients should never need to use it.  It is for internal debugging on client machines.
            bool updaterDisabled = File.Exists(DisableUpdaterFile);
            if (updaterDisabled)
                BasicLogManager.GetLogger("UpdaterConfiguration").Info("Pro Fit Updater is disabled: The file '" + DisableUpdaterFile + "' exists.");

            return updaterDisabled;
        }

        #endregion Methods

        #region Properties (14)

        /// <summary>
        /// Loads on first access only; Reload is the only way shown to reread the file after that.
        /// </summary>
        private static UpdaterPersistedSettings PersistedSettings
        {
            get
            {
                if (_persistedSettings == null)
                {
                    _persistedSettings = UpdaterPersistedSettings.Load(SettingsLocation);
                }
                return _persistedSettings;
            }
            set
            {
                _persistedSettings = value;
            }
        }
        // Which client are we using?  Can be Clinical, Production, Test, or Demo.
        public static string ClientId2
        {
            get
            {
                return PersistedSettings.ClientId2;
            }
            set
            {
                PersistedSettings.ClientId2 = value;
                PersistedSettings.Save();
            }
        }

        // This could either be empty or it can be Office, Remote or OTC.. It has a trailing '\'
        public static string TargetAudience
        {
            get
            {
                return PersistedSettings.TargetAudience;
            }
            set
            {
                PersistedSettings.TargetAudience = value;
                PersistedSettings.Save();
            }
        }

        // locale
        public static string Locale
        {
            get
            {
                return PersistedSettings.Locale;
            }
            set
            {
                PersistedSettings.Locale = value;
                PersistedSettings.Save();
            }
        }

        // country 
        public static string Country
        {
            get
            {
                return PersistedSettings.Country;
            }
            set
            {
                PersistedSettings.Country = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// Load overwrites this with the installed build version every time, so a value set here
        /// lasts only until the next load.
        /// </summary>
        public static string ProFitVersion
        {
            get
            {
                return PersistedSettings.ProFitVersion;
            }
            set
            {
                PersistedSettings.ProFitVersion = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// The version of the most recent skipped update.  The updater will not notify the user of
        /// this version again.  It will reset if a newer version of ProFit is downloaded.
        /// </summary>
        public static string MostRecentlySkippedVersion
        {
            get
            {
                return PersistedSettings.MostRecentlySkippedVersion;
            }
            set
            {
                PersistedSettings.MostRecentlySkippedVersion = value;
                PersistedSettings.Save();
            }
        }

        public static string Manufacturer
        {
            get
            {
                return PersistedSettings.Manufacturer;
            }
            set
            {
                PersistedSettings.Manufacturer = value;
                PersistedSettings.Save();
            }
        }

        public static string UpdaterApiUrl
        {
            get
            {
                return PersistedSettings.UpdaterApiUrl;
            }
            set
            {
                PersistedSettings.UpdaterApiUrl = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// When was the last time we checked the update API and no update was found?
        /// </summary>
        public static DateTime LastCheckedForUpdatesWithNoUpdateFound
        {
            get
            {
                return PersistedSettings.LastCheckedForUpdatesWithNoUpdateFound;
            }
            set
            {
                PersistedSettings.LastCheckedForUpdatesWithNoUpdateFound = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// DateTime.MinValue, the default, means no snooze is set.
        /// </summary>
        public static DateTime SnoozeCheckForUpdatesUntil
        {
            get
            {
                return PersistedSettings.SnoozeCheckForUpdatesUntil;
            }
            set
            {
                PersistedSettings.SnoozeCheckForUpdatesUntil = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// Whether or not to allow the updater to run the next time ProFit is closed
        /// </summary>
        public static bool RunUpdaterOnNextProFitClose
        {
            get
            {
                return PersistedSettings.RunUpdaterOnNextProFitClose;
            }
            set
            {
                PersistedSettings.RunUpdaterOnNextProFitClose = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// Null keeps a third state besides true and false, so a missing answer can be told apart
        /// from a no.
        /// </summary>
        public static bool? AllowUpdaterToKeepProFitUpToDate
        {
            get
            {
                return PersistedSettings.AllowUpdaterToKeepProFitUpToDate;
            }
            set
            {
                PersistedSettings.AllowUpdaterToKeepProFitUpToDate = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// This value stores the available update's version in the event that we
        /// ask the user if they allow the updater to run, but they decline.
        /// </summary>
        public static string AvailableUpdateVersion
        {
            get
            {
                return PersistedSettings.AvailableUpdateVersion;
            }
            set
            {
                PersistedSettings.AvailableUpdateVersion = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// This value stores the release notes file for the version that was recently
        /// downloaded, then needs to be displayed during the next update check.
        /// </summary>
        public static string LatestNewsVersion
        {
            get
            {
                return PersistedSettings.LatestNewsVersion;
            }
            set
            {
                PersistedSettings.LatestNewsVersion = value;
                PersistedSettings.Save();
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Serialized to XML as a whole by PersistedSettingsHelper; public read-write properties become
    /// stored values, and FileName is excluded.
    /// </summary>
    public class UpdaterPersistedSettings : IPersistedSettings
    {
        #region Fields (12)

        private string _availableUpdateVersion = string.Empty;
        private string _clientId2 = string.Empty;
        private string _country = string.Empty;
        private string _MostRecentlySkippedVersion = string.Empty;
        private string _fileName;
        private string _latestNewsVersion = string.Empty;
        /// <summary>
        /// DateTime.MinValue stands for never checked.
        /// </summary>
        private DateTime _lastCheckedForUpdatesWithNoUpdateFound = DateTime.MinValue;
        private string _locale = string.Empty;
        private string _manufacturer = string.Empty;
        private string _proFitVersion = string.Empty;
        private bool _runUpdaterOnNextProFitClose;
        private DateTime _snoozeCheckForUpdatesUntil = DateTime.MinValue;
        private string _targetAudience = string.Empty;
        private string _updaterApiUrl = string.Empty;
        private bool? _allowUpdaterToKeepProFitUpToDate;

        #endregion Fields
        
        #region Methods

        /// <summary>
        /// The stored ProFitVersion is always replaced with the installed build version, which is
        /// "Unknown" when ProFit.ver is missing. This change is not saved here; it reaches disk
        /// with the next Save.
        /// </summary>
        public static UpdaterPersistedSettings Load(string filePath)
        {
            UpdaterPersistedSettings updaterPersistedSettings = PersistedSettingsHelper<UpdaterPersistedSettings>.Load(filePath);
            var currentProFitVersion = VersionNumberProvider.Instance.ProFitBuildVersion;
            updaterPersistedSettings.ProFitVersion = currentProFitVersion;

            return updaterPersistedSettings;
        }
        public void Save()
        {
            PersistedSettingsHelper<UpdaterPersistedSettings>.Save(this);
        }

        #endregion Methods

        #region Properties (15)

        public string ClientId2
        {
            get
            {
                return _clientId2;
            }
            set
            {
                _clientId2 = value;
            }
        }
        public string TargetAudience
        {
            get
            {
                return _targetAudience;
            }
            set
            {
                _targetAudience = value;
            }
        }

        public string Locale
        {
            get
            {
                return _locale;
            }
            set
            {
                _locale = value;
            }
        }

        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value;
            }
        }
        public string ProFitVersion
        {
            get
            {
                return _proFitVersion;
            }
            set
            {
                _proFitVersion = value;
            }
        }

        /// <summary>
        /// The version of the most recent skipped update.  The updater will not notify the user of
        /// this version again.  It will reset if a newer version of ProFit is downloaded.
        /// </summary>
        public string MostRecentlySkippedVersion
        {
            get
            {
                return _MostRecentlySkippedVersion;
            }
            set
            {
                _MostRecentlySkippedVersion = value;
            }
        }
        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            set
            {
                _manufacturer = value;
            }
        }

        public string UpdaterApiUrl
        {
            get
            {
                return _updaterApiUrl;
            }
            set
            {
                _updaterApiUrl = value;
            }
        }

        /// <summary>
        /// When was the last time we checked the update API and no update was found?
        /// </summary>
        public DateTime LastCheckedForUpdatesWithNoUpdateFound
        {
            get
            {
                return _lastCheckedForUpdatesWithNoUpdateFound;
            }
            set
            {
                _lastCheckedForUpdatesWithNoUpdateFound = value;
            }
        }

        public DateTime SnoozeCheckForUpdatesUntil
        {
            get
            {
                return _snoozeCheckForUpdatesUntil;
            }
            set
            {
                _snoozeCheckForUpdatesUntil = value;
            }
        }

        /// <summary>
        /// Whether or not to allow the updater to run the next time ProFit is closed
        /// </summary>
        public bool RunUpdaterOnNextProFitClose
        {
            get
            {
                return _runUpdaterOnNextProFitClose;
            }
            set
            {
                _runUpdaterOnNextProFitClose = value;
            }
        }
        public bool? AllowUpdaterToKeepProFitUpToDate
        {
            get
            {
                return _allowUpdaterToKeepProFitUpToDate;
            }
            set
            {
                _allowUpdaterToKeepProFitUpToDate = value;
            }
        }
        /// <summary>
        /// This value stores the available update's version in the event that we
        /// ask the user if they allow the updater to run, but they decline.
        /// </summary>
        public string AvailableUpdateVersion
        {
            get
            {
                return _availableUpdateVersion;
            }
            set
            {
                _availableUpdateVersion = value;
            }
        }

        /// <summary>
        /// This value stores the release notes file for the version that was recently
        /// downloaded, then needs to be displayed during the next update check.
        /// </summary>
        public string LatestNewsVersion
        {
            get
            {
                return _latestNewsVersion;
            }
            set
            {
                _latestNewsVersion = value;
            }
        }
        /// <summary>
        /// Kept out of the XML so the path is not stored inside the file it points to.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        #endregion Properties
    }
}

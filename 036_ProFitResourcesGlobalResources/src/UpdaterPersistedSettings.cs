/*
 * Holds updater state that is stored as XML: client and locale details, the running and skipped
 * versions, the available update and news versions, and the timestamps for snoozing and the last
 * check that found no update. Load reads an instance through the shared generic settings helper
 * and then replaces ProFitVersion with the running assembly's version. Save writes the instance
 * back through the same helper. FileName is kept out of the XML because it is marked XmlIgnore.
 */
using ProFit.Framework.Configuration;
using System;

namespace ProFit.Resources.GlobalResources
{
    public class UpdaterPersistedSettings : IPersistedSettings
    {
        #region private member variables

        string _clientId2 = string.Empty;
        string _targetAudience = string.Empty;
        string _locale = string.Empty;
        string _country = string.Empty;
        string _proFitVersion = string.Empty;
        string _MostRecentlySkippedVersion = string.Empty;
        string _manufacturer = string.Empty;
        string _updaterApiUrl = string.Empty;
        /// <summary>
        /// DateTime.MinValue is the starting value before any check that found no update has been
        /// recorded.
        /// </summary>
        DateTime _lastCheckedForUpdatesWithNoUpdateFound = DateTime.MinValue;
        DateTime _snoozeCheckForUpdatesUntil = DateTime.MinValue;
        bool _runUpdaterOnNextProFitClose = false;
        /// <summary>
        /// Nullable, so null (no answer stored) stays distinct from an explicit true or false.
        /// </summary>
        bool? _allowUpdaterToKeepProFitUpToDate = null;
        string _availableUpdateVersion = string.Empty;
        string _latestNewsVersion = string.Empty;
        string _fileName;

        #endregion private member variables

        #region public members

        public string ClientId2 { get { return _clientId2; } set { _clientId2 = value; } }
        public string TargetAudience { get { return _targetAudience; } set { _targetAudience = value; } }
        public string Locale { get { return _locale; } set { _locale = value; } }
        public string Country { get { return _country; } set { _country = value; } }
        public string ProFitVersion { get { return _proFitVersion; } set { _proFitVersion = value; } }
        public string MostRecentlySkippedVersion
        {
            get { return _MostRecentlySkippedVersion; }
            set { _MostRecentlySkippedVersion = value; }
        }
        public string Manufacturer { get { return _manufacturer; } set { _manufacturer = value; } }
        public string UpdaterApiUrl { get { return _updaterApiUrl; } set { _updaterApiUrl = value; } }
        public DateTime LastCheckedForUpdatesWithNoUpdateFound { get { return _lastCheckedForUpdatesWithNoUpdateFound; } set { _lastCheckedForUpdatesWithNoUpdateFound = value; } }
        public DateTime SnoozeCheckForUpdatesUntil { get { return _snoozeCheckForUpdatesUntil; } set { _snoozeCheckForUpdatesUntil = value; } }
        public bool RunUpdaterOnNextProFitClose { get { return _runUpdaterOnNextProFitClose; } set { _runUpdaterOnNextProFitClose = value; } }
        public bool? AllowUpdaterToKeepProFitUpToDate { get { return _allowUpdaterToKeepProFitUpToDate; } set { _allowUpdaterToKeepProFitUpToDate = value; } }
        public string AvailableUpdateVersion { get { return _availableUpdateVersion; } set { _availableUpdateVersion = value; } }
        public string LatestNewsVersion { get { return _latestNewsVersion; } set { _latestNewsVersion = value; } }
        /// <summary>
        /// XmlIgnore keeps the file's own path out of the XML it describes.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string FileName { get { return _fileName; } set { _fileName = value; } }

        #endregion public member variables

        #region public static methods

        public static UpdaterPersistedSettings Load(string filePath)
        {
            var instance = PersistedSettingsHelper<UpdaterPersistedSettings>.Load(filePath);

            // The stored version is overwritten on every load. A file written by an older build
            // therefore reports the current assembly version, and the next Save persists that
            // version.
            var vnp = VersionNumberProvider.Instance;
            string proFitVersion = vnp.ProFitAssemblyVersion;
            instance.ProFitVersion = proFitVersion;
            return instance;
        }

        /// <summary>
        /// Serializes every public property except FileName through the same helper that Load uses.
        /// </summary>
        public void Save()
        {
            PersistedSettingsHelper<UpdaterPersistedSettings>.Save(this);
        }

        #endregion public static methods
    }
}

/*
 * Exposes the updater's persisted settings as static properties backed by one cached
 * UpdaterPersistedSettings object. The object is loaded from SettingsLocation on first access or
 * by Reload. Every setter changes the cached object and saves it at once, so each assignment is a
 * separate write to disk. All paths sit under the machine-wide common application data folder, and
 * a marker file there switches the updater off for the machine.
 */
using System;
using System.IO;
using ProFitStringEnums;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;

namespace ProFit.Resources.GlobalResources
{
    public static class UpdaterConfiguration
    {
        /// <summary>
        /// Null until the first setting is used or Reload runs. All public properties go through
        /// PersistedSettings, not this field.
        /// </summary>
        private static UpdaterPersistedSettings _persistedSettings;

        public static void Reload()
        {
            // Always rereads the file, picking up changes made outside this class; the previous
            // cached object is dropped.
            _persistedSettings = UpdaterPersistedSettings.Load(SettingsLocation);
        }

        private static UpdaterPersistedSettings PersistedSettings
        {
            get
            {
                // The first read or write of any setting triggers the load; touching only the path
                // fields does not.
                if (_persistedSettings == null)
                {
                    _persistedSettings = UpdaterPersistedSettings.Load(SettingsLocation);
                }
                return _persistedSettings;
            }
            set { _persistedSettings = value; }
        }

        public static string ClientId2
        {
			get { return PersistedSettings.ClientId2; }
            set
            {
                // PersistedSettings is read twice here, and both reads return the cached object,
                // so the object saved is the one just changed.
                PersistedSettings.ClientId2 = value;
                PersistedSettings.Save();
            }
        }

        public static string TargetAudience
        {
            get { return PersistedSettings.TargetAudience; }
            set
            {
                PersistedSettings.TargetAudience = value;
                PersistedSettings.Save();
            }
        }

        public static string Locale
        {
            get { return PersistedSettings.Locale; }
            set
            {
                PersistedSettings.Locale = value;
                PersistedSettings.Save();
            }
        }

        public static string Country
        {
            get { return PersistedSettings.Country; }
            set
            {
                PersistedSettings.Country = value;
                PersistedSettings.Save();
            }
        }

        public static string ProFitVersion
        {
            get { return PersistedSettings.ProFitVersion; }
            set
            {
                PersistedSettings.ProFitVersion = value;
                PersistedSettings.Save();
            }
        }

        public static string MostRecentlySkippedVersion
        {
            get { return PersistedSettings.MostRecentlySkippedVersion; }
            set
            {
                PersistedSettings.MostRecentlySkippedVersion = value;
                PersistedSettings.Save();
            }
        }

        public static string Manufacturer
        {
            get { return PersistedSettings.Manufacturer; }
            set
            {
                PersistedSettings.Manufacturer = value;
                PersistedSettings.Save();
            }
        }

        public static string UpdaterApiUrl
        {
            get { return PersistedSettings.UpdaterApiUrl; }
            set
            {
                PersistedSettings.UpdaterApiUrl = value;
                PersistedSettings.Save();
            }
        }

        public static DateTime LastCheckedForUpdatesWithNoUpdateFound
        {
            get { return PersistedSettings.LastCheckedForUpdatesWithNoUpdateFound; }
            set
            {
                PersistedSettings.LastCheckedForUpdatesWithNoUpdateFound = value;
                PersistedSettings.Save();
            }
        }

        public static DateTime SnoozeCheckForUpdatesUntil
        {
            get { return PersistedSettings.SnoozeCheckForUpdatesUntil; }
            set
            {
                PersistedSettings.SnoozeCheckForUpdatesUntil = value;
                PersistedSettings.Save();
            }
        }

        public static bool RunUpdaterOnNextProFitClose
        {
            get { return PersistedSettings.RunUpdaterOnNextProFitClose; }
            set
            {
                PersistedSettings.RunUpdaterOnNextProFitClose = value;
                PersistedSettings.Save();
            }
        }

        public static bool? AllowUpdaterToKeepProFitUpToDate
        {
            get { return PersistedSettings.AllowUpdaterToKeepProFitUpToDate; }
            set
            {
                PersistedSettings.AllowUpdaterToKeepProFitUpToDate = value;
                PersistedSettings.Save();
            }
        }

        public static string AvailableUpdateVersion
        {
            get { return PersistedSettings.AvailableUpdateVersion; }
            set
            {
                PersistedSettings.AvailableUpdateVersion = value;
                PersistedSettings.Save();
            }
        }

        public static string LatestNewsVersion
        {
            get { return PersistedSettings.LatestNewsVersion; }
            set
            {
                PersistedSettings.LatestNewsVersion = value;
                PersistedSettings.Save();
            }
        }

        public static bool UpdaterDisabledForThisMachine()
        {
            // Only the file's existence matters; its contents are never read.
            return File.Exists(DisableUpdaterFile);
        }

        /// <summary>
        /// Static readonly initializers run in declaration order, so ConfigurationBasePath must
        /// stay above the fields built from it. If it were moved below them, it would still be null
        /// when Path.Combine runs, and Path.Combine would throw.
        /// </summary>
        public static readonly string ConfigurationBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ProFit Updater");
        public static readonly string SettingsLocation = Path.Combine(ConfigurationBasePath, "UpdaterSettings.config");
        public static readonly string DefaultDownloadDirectory = Path.Combine(ConfigurationBasePath, "downloads");
        /// <summary>
        /// Translated once, when the class is initialized, so the value does not follow a later
        /// change of UI language.
        /// </summary>
        public static readonly string UpdaterName = UITranslator.GetString(ProFitStringKeys.ses_ProFit_Updater);

        /// <summary>
        /// Read only by UpdaterDisabledForThisMachine; like the public paths, it depends on
        /// ConfigurationBasePath being initialized first.
        /// </summary>
        private static readonly string DisableUpdaterFile = Path.Combine(ConfigurationBasePath, "DisableProFitUpdater.txt");
    }
}

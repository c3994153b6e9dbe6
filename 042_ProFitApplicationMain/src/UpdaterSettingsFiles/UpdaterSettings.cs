/*
 * Exposes the updater's persisted settings as static properties backed by one lazily loaded
 * object, and every setter stores its value and saves at once. SaveInitialValuesIfNeeded fills in
 * identity, version, manufacturer, target audience, locale and country from the running
 * application. It supplies an API URL only when none is stored, and picks a default for the
 * auto-update flag from the target audience.
 */
using System.IO;

using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace UpdaterSettingsFiles
{
    internal static class UpdaterSettings
    {
        /// <summary>
        /// Null until the first property access loads it from the settings location; after that
        /// every property reuses it.
        /// </summary>
        private static UpdaterPersistedSettings persistedSettings;

        public static string ClientId2
        {
            get => PersistedSettings.ClientId2;
            set
            {
                // Each setter saves on its own, so assigning several properties calls Save once
                // per assignment.
                PersistedSettings.ClientId2 = value;
                PersistedSettings.Save();
            }
        }

        public static string TargetAudience
        {
            get => PersistedSettings.TargetAudience;
            set
            {
                PersistedSettings.TargetAudience = value;
                PersistedSettings.Save();
            }
        }

        public static string Locale
        {
            get => PersistedSettings.Locale;
            set
            {
                PersistedSettings.Locale = value;
                PersistedSettings.Save();
            }
        }

        public static string Country
        {
            get => PersistedSettings.Country;
            set
            {
                PersistedSettings.Country = value;
                PersistedSettings.Save();
            }
        }

        public static string ProFitVersion
        {
            get => PersistedSettings.ProFitVersion;
            set
            {
                PersistedSettings.ProFitVersion = value;
                PersistedSettings.Save();
            }
        }

        public static string Manufacturer
        {
            get => PersistedSettings.Manufacturer;
            set
            {
                PersistedSettings.Manufacturer = value;
                PersistedSettings.Save();
            }
        }

        public static string UpdaterApiUrl
        {
            get => PersistedSettings.UpdaterApiUrl;
            set
            {
                PersistedSettings.UpdaterApiUrl = value;
                PersistedSettings.Save();
            }
        }

        /// <summary>
        /// Nullable: null marks a store whose flag has never been set, which
        /// SaveInitialValuesIfNeeded checks before doing any work.
        /// </summary>
        public static bool? AllowUpdaterToKeepProFitUpToDate
        {
            get => PersistedSettings.AllowUpdaterToKeepProFitUpToDate;
            set
            {
                PersistedSettings.AllowUpdaterToKeepProFitUpToDate = value;
                PersistedSettings.Save();
            }
        }

        public static bool RunUpdaterOnNextProFitClose
        {
            get => PersistedSettings.RunUpdaterOnNextProFitClose;
            set
            {
                PersistedSettings.RunUpdaterOnNextProFitClose = value;
                PersistedSettings.Save();
            }
        }

        public static void SaveInitialValuesIfNeeded()
        {
            // This confirms the file has already been populated with expected defaults.
            if (File.Exists(UpdaterConfiguration.SettingsLocation) && AllowUpdaterToKeepProFitUpToDate != null)
            {
                return;
            }

            // Past the early return, the values below are refreshed from the running application
            // on every call and overwrite what was stored, each assignment with its own save.
            var generalTabUserPreferencesFacade = new GeneralTabUserPreferencesFacade();

            ClientId2 = ProFit.DataTracking.Configuration.ClientId2;
            ProFitVersion = VersionNumberProvider.Instance.ProFitBuildVersion;
            Manufacturer = PFSVersionManager.Instance.Manufacturer;
            TargetAudience = TranslationContext.CurrentTargetAudience;
            Locale = TranslationContext.CurrentLocale;
            Country = generalTabUserPreferencesFacade.Country;

            // A stored URL is kept; only an empty or missing one gets the built-in default.
            if (string.IsNullOrEmpty(UpdaterApiUrl))
            {
                UpdaterApiUrl = "https://updater.example/api/";
            }

            if (AllowUpdaterToKeepProFitUpToDate == null)
            {
                // TargetAudience was assigned just above, so this reads the current audience. The
                // three listed audiences default to false and every other audience to true, and an
                // already stored value is left alone.
                AllowUpdaterToKeepProFitUpToDate = TargetAudience is not ("VA" or "Zenrovio Norway" or "GallaVik");

                if (AllowUpdaterToKeepProFitUpToDate == false)
                {
                    BasicLogManager.GetLogger(nameof(UpdaterConfiguration))
                        .Info($"Pro Fit Updater is disabled: Target Audience {TargetAudience} defaults {nameof(AllowUpdaterToKeepProFitUpToDate)} to false.");
                }
            }

            PersistedSettings.Save();
        }

        private static UpdaterPersistedSettings PersistedSettings
        {
            // The ??= loads only while the cached field is null, so the first read or write of any
            // property triggers the load.
            get => persistedSettings ??= UpdaterPersistedSettings.Load(UpdaterConfiguration.SettingsLocation);
            set => persistedSettings = value;
        }
    }
}

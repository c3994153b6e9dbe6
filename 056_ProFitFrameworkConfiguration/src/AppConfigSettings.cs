/*
 * Resolves the configuration directory and reads string, boolean and integer app settings, looking
 * first in the process's own appSettings and then in any extra configuration files registered
 * through AddExternalSettingFile. The config directory and the polling interval are computed once,
 * under their own locks, and kept in static fields for the life of the process. The typed getters
 * all go through GetAppSettingFromAnywhere. They turn empty or unparsable text into null and log
 * the swallowed parse error at debug level. The redirect helpers resolve a relative URL against a
 * configurable base and append URL-encoded audience, locale and version query parameters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using ProFit.Framework.Components;

namespace ProFit.Framework.Configuration
{
    public class AppConfigSettings
    {
        private static readonly object CachedConfigPathLock = new object();
        private static string _cachedConfigPath;
        /// <summary>
        /// Holds (full path, appSettings section) pairs in registration order, so when several
        /// external files define the same key, lookups return the value from the file registered
        /// first.
        /// </summary>
        private static readonly List<Tuple<string, AppSettingsSection>> ExternalConfigurations = new();
        private static readonly object AudiologyCommunicationsPollingIntervalInMsLock = new object(); 
        /// <summary>
        /// -1 means "not read yet"; the getter reloads while the value is negative and only ever
        /// stores a positive number.
        /// </summary>
        private static int _audiologyCommunicationsPollingIntervalInMs = -1;

        public static string ConfigPath
        {
            get
            {
                // The lock makes concurrent first callers compute and publish a single cached
                // value.
                lock (CachedConfigPathLock)
                {
                    if(_cachedConfigPath == null)
                    {
                        string assemblyLocation = Assembly.GetExecutingAssembly().Location;
                        if (assemblyLocation.StartsWith("file:///"))
                        {
                            assemblyLocation = assemblyLocation.Substring(8);
                        }
                        string directoryPath = Path.GetDirectoryName(assemblyLocation);
                        // A rooted override is used as is; a relative one is resolved against the
                        // assembly folder, e.g. assembly in C:\App\bin with override "..\Config"
                        // gives C:\App\Config once GetFullPath collapses the "..".
                        string configPathOverride = ConfigurationManager.AppSettings["AudiologyConfigPath"];
                        if (configPathOverride != null)
                        {
                            if (Path.IsPathRooted(configPathOverride))
                            {
                                directoryPath = configPathOverride;
                            }
                            else
                            {
                                directoryPath = Path.Combine(directoryPath, configPathOverride);
                                directoryPath = Path.GetFullPath(directoryPath);
                            }
                        }

                        // Trims one trailing backslash but keeps a three-character root, e.g.
                        // "C:\" stays "C:\" while "C:\Cfg\" becomes "C:\Cfg".
                        if (directoryPath.EndsWith("\\") && directoryPath.Length > 3)
                        {
                            directoryPath = directoryPath.Substring(0, directoryPath.Length - 1);
                        }

                        _cachedConfigPath = directoryPath;
                    }

                    return _cachedConfigPath;
                }
            }
        }

        /// <summary>
        /// Paths are compared case-insensitively, so registering the same file twice with different
        /// casing loads it once. With ConfigurationUserLevel.None, only the mapped file is opened,
        /// without per-user config layers.
        /// </summary>
        public static void AddExternalSettingFile(string configurationFullPath)
        {

            if (ExternalConfigurations.Any(cfg => cfg.Item1.Equals(configurationFullPath, StringComparison.OrdinalIgnoreCase)))
            {
                // Configuration already loaded
                return;
            }

            var map = new ExeConfigurationFileMap { ExeConfigFilename = configurationFullPath };

            var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            ExternalConfigurations.Add(Tuple.Create(configurationFullPath, configuration.AppSettings));
        }

        /// <summary>
        /// Returns the main appSettings value whenever it is non-null, even if it is empty.
        /// Otherwise it returns the first non-null value from the external files in registration
        /// order, and null when no source has the key.
        /// </summary>
        public static string GetAppSettingFromAnywhere(string key)
        {
            var setting = ConfigurationManager.AppSettings[key];

            // Is null if not found: https://msdn.microsoft.com/en-us/library/system.configuration.configurationmanager.appsettings.aspx
            if (setting != null)
            {
                return setting;
            }

            foreach (var external in ExternalConfigurations)
            {
                // Settings[key] yields a null element for a missing key, so the element is checked
                // before its Value.
                var value = external.Item2.Settings[key];
                if(value != null && value.Value != null)
                {
                    return value.Value;
                }
            }

            return null;
        }

        public static bool GetAppSettingBool(string appSettingKey, bool defaultValueToUseForNotFoundOrInvalidKey)
        {
            // A missing, empty or unparsable value falls back to the default, e.g. "yes" or an
            // absent key both return defaultValueToUseForNotFoundOrInvalidKey.
            return GetAppSettingBool(appSettingKey) ?? defaultValueToUseForNotFoundOrInvalidKey;
        }

        public static bool? GetAppSettingBool(string appSettingKey)
        {
            string valueStr = GetAppSettingFromAnywhere(appSettingKey);
            // An empty value counts as unset, so no parse is attempted and no error is logged.
            if (string.IsNullOrEmpty(valueStr))
            {
                return null;
            }
            
            try
            {
                // bool.Parse accepts "true" or "false" in any case, with surrounding whitespace;
                // any other text throws, is logged and gives null.
                return bool.Parse(valueStr);
            }
            catch
            {
                BasicLogManager.GetLogger(typeof (AppConfigSettings)).SwallowedExceptionDebug(1);
                return null;
            }
        }

        public static int? GetAppSettingInteger(string appSettingKey)
        {
            string valueStr = GetAppSettingFromAnywhere(appSettingKey);
            if (string.IsNullOrEmpty(valueStr))
            {
                return null;
            }

            try
            {
                // Invariant culture keeps parsing independent of the machine's regional settings;
                // non-numeric or out-of-range text throws and gives null.
                return int.Parse(valueStr, CultureInfo.InvariantCulture);
            }
            catch
            {
                BasicLogManager.GetLogger(typeof (AppConfigSettings)).SwallowedExceptionDebug(1);
                return null;
            }
        }

        /// <summary>
        /// Reads only the main appSettings, not external files. The default is 1000 ms, and only a
        /// positive parsed value replaces it, e.g. "250" gives 250 while "0", "-5" or "abc" give
        /// 1000.
        /// </summary>
        public static int AudiologyCommunicationsPollingIntervalInMs
        {
            get
            {
                //Reading config file settings is an expensive operation.
                //Call this method several times a second and we will experience noticeable performance degradation.
                //Cache the value so that we read from the config only once.

                lock (AudiologyCommunicationsPollingIntervalInMsLock)
                {
                    if (_audiologyCommunicationsPollingIntervalInMs < 0)
                    {
                        //Hit the config file only if our cached value has been invalidated.
                        //This code consolidates all usages that formerly hit the config file for the value.
                        _audiologyCommunicationsPollingIntervalInMs = 1000; //Default.
                        string valueStr = ConfigurationManager.AppSettings["AudiologyCommunicationsPollingIntervalInMs"];
                        if (valueStr != null)
                        {
                            try
                            {
                                int configValue = int.Parse(valueStr, CultureInfo.InvariantCulture);
                                if (configValue > 0)
                                {
                                    _audiologyCommunicationsPollingIntervalInMs = configValue;
                                }
                            }
                            catch
                            {
                                BasicLogManager.GetLogger(typeof (AppConfigSettings)).SwallowedExceptionDebug(1);
                            }
                        }
                    }

                    return _audiologyCommunicationsPollingIntervalInMs;
                }
            }
        }

        /// <summary>
        /// A blank override falls back to the built-in base. new Uri(base, relative) follows
        /// standard resolution: a path without a leading slash replaces the base's last segment, a
        /// leading slash replaces the whole path, and an absolute relativeUrl ignores the base
        /// entirely.
        /// </summary>
        public static string GetInspireRedirectUrl(string relativeUrl)
        {
            // As relative url needs to be defined as well as a fully recorded URL
            // since you could end up overriding the relative URL with an absolute
            // URL to Inspire again.
            var inspireBaseUrl = GetAppSettingFromAnywhere("InspireRedirectBaseURLOverride");

            if (string.IsNullOrWhiteSpace(inspireBaseUrl))
                inspireBaseUrl = "https://redirect.example";
             
            var inspireBase = new Uri(inspireBaseUrl);

            var url = new Uri(inspireBase, relativeUrl);

            return url.ToString();
        } 

        public static string GetInspireRedirectUrlWithParameters(string relativeUrl, string version)
        {
            // Takes the audience and locale from TranslationContext's current values at call time.
            return GetInspireRedirectUrlWithParameters(relativeUrl, TranslationContext.CurrentTargetAudience, TranslationContext.CurrentLocale, version);
        }

        public static string GetInspireRedirectUrlWithParameters(string relativeUrl, string target, string locale, string version)
        {
            var url = GetInspireRedirectUrl(relativeUrl);

            // Each value is URL-encoded so spaces or '&' cannot split the query, e.g. a version
            // "1.2 beta" is sent as "1.2+beta".
            var query = String.Format("{0}?TargetAudience={1}&Locale={2}&Version={3}",
                url, HttpUtility.UrlEncode(target),
                HttpUtility.UrlEncode(locale), HttpUtility.UrlEncode(version));

            return query;
        }
    }
}

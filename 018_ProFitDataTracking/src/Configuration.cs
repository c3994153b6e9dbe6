/*
 * Returns a persisted client identifier, creating and saving one the first time it is found empty.
 * Each read of ClientId2 clears the cached settings, so the settings are reloaded from the shared
 * config file every time. Loading creates the config folder if needed and, when the new file is
 * missing, copies the file from the older folder first. Any failure is reported through TrackData
 * and gives an empty string.
 */
using System;
using System.Globalization;
using System.IO;

namespace ProFit.DataTracking
{
    /// <summary>
    /// Configuration for Data Tracking
    /// </summary>
    public static class Configuration
    {
        private const string SettingFileName = "Common.config";

        private static PersistedSettings _persistedSettings;

        /// <summary>
        /// Persisted user client Id2
        /// </summary>
        public static string ClientId2
        {
            get
            {
                try
                {
                    // Clearing the cache makes the next access reload the file, so the value comes
                    // from disk rather than from an earlier in-memory instance.
                    PersistedSettings = null;
                    if (string.IsNullOrEmpty(PersistedSettings.ClientId2))
                    {
                        var rnd = new Random();
                        var i1 = rnd.Next();
                        var i2 = rnd.Next();
                        // i1 fills the high 32 bits and i2 the low; Random.Next is never negative,
                        // so the sum cannot overflow. For example, i1 = 1 and i2 = 2 give
                        // 4294967298.
                        var l = ((ulong)i1 << 32) + (ulong)i2;
                        PersistedSettings.ClientId2 = Guid.NewGuid() + "+" + l.ToString(CultureInfo.InvariantCulture);
                        PersistedSettings.Save();
                    }
                    return PersistedSettings.ClientId2;
                }
                catch (Exception e)
                {
                    TrackData.ExceptionOccured(e);
                    // Callers get an empty string on any failure, so they cannot tell a failure
                    // from a missing id.
                    return string.Empty;
                }
            }
        }
        
        private static PersistedSettings PersistedSettings
        {
            get
            {
                if (_persistedSettings == null)
                {
                    string teldeLiaApplicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ProFit Updater");
                    string commonConfigFile = Path.Combine(teldeLiaApplicationData, SettingFileName);

                    string oldCommonApplicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Inspire Updater");
                    string oldCommonConfigFile = Path.Combine(oldCommonApplicationData, SettingFileName);

                    // Make sure the config directory exists so we can load the file from it.
                    if (!Directory.Exists(teldeLiaApplicationData))
                    {
                        Directory.CreateDirectory(teldeLiaApplicationData);
                    }

                    // The copy happens only when the new file is absent, so an existing new file
                    // is never overwritten.
                    if (!File.Exists(commonConfigFile) && File.Exists(oldCommonConfigFile))
                    {
                        File.Copy(oldCommonConfigFile, commonConfigFile);
                    }

                    _persistedSettings = PersistedSettings.Load(commonConfigFile);
                }
                return _persistedSettings;
            }
            set => _persistedSettings = value;
        }
    }
}

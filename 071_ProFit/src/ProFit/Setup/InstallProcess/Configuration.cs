/*
 * Keeps a per-machine client identifier in a settings file under the common application data
 * folder. The ClientId2 getter clears the cached settings, reloads them through the private
 * PersistedSettings property, and if no identifier is stored yet, creates one and saves it, so
 * later reads return the same value. Before loading, the loader copies the settings file over from
 * a second updater folder when the file exists only there. Any exception is logged and turns into
 * an empty string.
 */
using System;
using System.Globalization;
using System.IO;
using log4net;

namespace ProFit.Setup.InstallProcess
{
    public static class Configuration
    {
        
        private static PersistedSettings _persistedSettings;

        public static string ClientId2
        {
            get
            {
                try
                {
                    // Clearing the cached field makes the property below reload from disk on every
                    // read, so each call sees the file's current content.
                    PersistedSettings = null;
                    var ps = PersistedSettings;
                    if (string.IsNullOrEmpty(ps.ClientId2))
                    {
                        var random = new Random();
                        int high = random.Next();
                        int low = random.Next();
                        // Random.Next never returns a negative number, so the casts are exact:
                        // high is shifted into the upper 32 bits and low added, e.g. high 1 and
                        // low 2 give 4294967298. The identifier is a new GUID, a plus sign and
                        // this number.
                        ulong value = ((ulong)high << 32) + (ulong)low;
                        ps.ClientId2 = Guid.NewGuid() + "+" + value.ToString(CultureInfo.InvariantCulture);
                        ps.Save();
                    }

                    return ps.ClientId2;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(typeof(ProgramArgumentMode)).Error("Reading ClientID2 ", ex);
                    return string.Empty;
                }

            }
        }

        private static PersistedSettings PersistedSettings
        {
            get
            {
                // Loads once until the setter clears the field. When the file exists only in the
                // second folder it is copied into the first, creating the folder if needed; a file
                // already in the first folder is never overwritten.
                if (_persistedSettings == null)
                {
                    var commonApplicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    var proFitStateDirectory = Path.Combine(commonApplicationDataFolder, "ProFit Updater");
                    var proFitFileName = Path.Combine(proFitStateDirectory, "Common.config");
                    var inspireStateDirectory = Path.Combine(commonApplicationDataFolder, "Inspire Updater");
                    var inspireFileName = Path.Combine(inspireStateDirectory, "Common.config");
                    if (!File.Exists(proFitFileName) && File.Exists(inspireFileName))
                    {
                        Directory.CreateDirectory(proFitStateDirectory);
                        File.Copy(inspireFileName, proFitFileName);
                    }

                    _persistedSettings = PersistedSettings.Load(proFitFileName);
                }
                
                return _persistedSettings;
            }
            set => _persistedSettings = value;
        }
    }
}

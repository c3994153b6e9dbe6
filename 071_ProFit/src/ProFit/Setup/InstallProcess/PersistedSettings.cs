/*
 * A settings record holding the client identifier. Loading and saving go through the shared
 * persisted-settings helper, and FileName is marked to be skipped by XML serialization.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using System.Xml.Serialization;

namespace ProFit.Setup.InstallProcess
{
    public class PersistedSettings : IPersistedSettings
    {
        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// Defaults to empty, which Configuration takes as the cue to generate and save a new
        /// identifier.
        /// </summary>
        public string ClientId2 { get; set; } = string.Empty;


        internal static PersistedSettings Load(string preferencesFileName)
        {
            return PersistedSettingsHelper<PersistedSettings>.Load(preferencesFileName);
        }

        public void Save()
        {
            PersistedSettingsHelper<PersistedSettings>.Save(this);
        }
    }
}

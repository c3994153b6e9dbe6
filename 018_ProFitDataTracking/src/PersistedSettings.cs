using System.Xml.Serialization;

namespace ProFit.DataTracking
{
    /// <summary>
    /// A simple class to help us manage the persisted settings of the ProfitSupport persisted settings
    /// manageable.
    /// </summary>
    public class PersistedSettings : IPersistedSettings
    {
        /// <summary>
        /// Not serialized, so the path is not stored inside the file itself.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// Starts empty so that an absent element counts as no identifier and a new one is created.
        /// </summary>
        public string ClientId2 { get; set; } = string.Empty;

        /// <summary>
        /// Loads the profit preferences
        /// </summary>
        /// <param name="preferencesFileName">Name of the preferences file.</param>
        /// <returns></returns>
        internal static PersistedSettings Load(string preferencesFileName)
        {
            // The file name is passed to the shared helper, which does the loading.
            return PersistedSettingsHelper<PersistedSettings>.Load(preferencesFileName);
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            PersistedSettingsHelper<PersistedSettings>.Save(this);
        }
    }
}

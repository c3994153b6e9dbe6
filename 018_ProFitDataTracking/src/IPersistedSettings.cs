namespace ProFit.DataTracking
{
    /// <summary>
    /// Represents the settings for persisting datatracking logs.
    /// </summary>
    public interface IPersistedSettings
    {
        /// <summary>
        /// Saves these settings to persistent storage.
        /// </summary>
        void Save();

        /// <summary>
        /// Gets or sets the persisted file name.
        /// </summary>
        string FileName { get; set; }
    }
}

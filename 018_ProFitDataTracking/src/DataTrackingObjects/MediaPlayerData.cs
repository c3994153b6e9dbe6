namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// an object for tracking the values for the media player
    /// </summary>
    public class MediaPlayerData
    {
        /// <summary>
        /// Both values start empty rather than null.
        /// </summary>
        public MediaPlayerData()
        {
            FilePlayed = string.Empty;
            PlayLocation = string.Empty;
        }

        public string FilePlayed { get; set; }

        public string PlayLocation { get; set; }
    }
}

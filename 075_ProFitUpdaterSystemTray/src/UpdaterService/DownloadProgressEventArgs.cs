/*
 * Reports download progress in one of two shapes. The first constructor fills the byte counts,
 * elapsed time, internet availability and update title for a progress update. The second sets only
 * the Validating flag. CheckForUpdatesViewModel turns SessionBytesDownloaded over
 * SessionBytesTotal into a whole percentage. For example, 3,000,000 of 8,000,000 bytes shows as
 * 37. All properties are auto-properties with public setters.
 */
using System;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    [Serializable]
    /// <summary>
    /// Download Progress Event Arguments
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class DownloadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadProgressEventArgs" /> class.
        /// </summary>
        /// <param name="sessionBytesDownloaded">The session bytes downloaded.</param>
        /// <param name="sessionBytesTotal">The session bytes total.</param>
        /// <param name="sessionDownloadTime">The session download time.</param>
        /// <param name="isInternetAvailable">Indicates if the internet is still available.</param>
        /// <param name="updateTitle">The update title.</param>
        public DownloadProgressEventArgs(ulong sessionBytesDownloaded, ulong sessionBytesTotal,
            TimeSpan sessionDownloadTime, bool isInternetAvailable, string updateTitle)
        {
            // The byte counts are unsigned, so neither can be negative. Nothing here checks that
            // downloaded bytes stay at or below the total.
            SessionBytesDownloaded = sessionBytesDownloaded;
            SessionBytesTotal = sessionBytesTotal;
            SessionDownloadTime = sessionDownloadTime;
            IsInternetAvailable = isInternetAvailable;
            UpdateTitle = updateTitle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadProgressEventArgs"/> class.
        /// </summary>
        /// <param name="validating">if set to <c>true</c> [validating].</param>
        public DownloadProgressEventArgs(bool validating)
        {
            // In this form the byte counts stay 0, SessionDownloadTime stays TimeSpan.Zero,
            // IsInternetAvailable stays false and UpdateTitle stays null. A percentage computed
            // from such an instance would divide zero by zero.
            Validating = validating;
        }

        /// <summary>
        /// Gets or sets the session bytes downloaded.
        /// </summary>
        /// <value>
        /// The session bytes downloaded.
        /// </value>
        public ulong SessionBytesDownloaded { get; set; }

        /// <summary>
        /// Gets or sets the session bytes total.
        /// </summary>
        /// <value>
        /// The session bytes total.
        /// </value>
        public ulong SessionBytesTotal { get; set; }

        /// <summary>
        /// Gets or sets the session download time.
        /// </summary>
        /// <value>
        /// The session download time.
        /// </value>
        public TimeSpan SessionDownloadTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DownloadProgressEventArgs"/> is validating.
        /// </summary>
        /// <value>
        ///   <c>true</c> if validating; otherwise, <c>false</c>.
        /// </value>
        public bool Validating { get; set; }

        /// <summary>
        /// Gets or sets the update title.
        /// </summary>
        /// <value>
        /// The update title.
        /// </value>
        public string UpdateTitle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is network available.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is network available; otherwise, <c>false</c>.
        /// </value>
        public bool IsInternetAvailable { get; set; }
    }
}

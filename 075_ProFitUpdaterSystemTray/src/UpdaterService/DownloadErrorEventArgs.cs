/*
 * Carries the data for a download failure: the update's Guid, a DownloadError value and an untyped
 * extra object. CheckForUpdatesViewModel's error handler reads only UpdateId, logs the error event
 * and shows the failed state.
 */
using System;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    [Serializable]
    /// <summary>
    /// DownloadErrorEventArgs
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class DownloadErrorEventArgs : EventArgs
    {
        private Guid updateId;
        private DownloadError downloadError;
        /// <summary>
        /// downloadErrorData is typed as object, so any detail can be attached. A consumer has to
        /// test its type before using it, and it may be null.
        /// </summary>
        private object downloadErrorData;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadErrorEventArgs" /> class.
        /// </summary>
        /// <param name="updateId">The update id.</param>
        /// <param name="downloadError">The download error.</param>
        /// <param name="downloadErrorData">The download error data.</param>
        public DownloadErrorEventArgs(Guid updateId, DownloadError downloadError, object downloadErrorData)
        {
            // All three values are stored exactly as passed, with no validation. A null
            // downloadErrorData is kept as null.
            UpdateId = updateId;
            DownloadError = downloadError;
            DownloadErrorData = downloadErrorData;
        }

        /// <summary>
        /// Gets the update id.
        /// </summary>
        /// <value>
        /// The update id.
        /// </value>
        public Guid UpdateId
        {
            get { return updateId; }
            set { updateId = value; }
        }

        /// <summary>
        /// Gets the download error.
        /// </summary>
        /// <value>
        /// The download error.
        /// </value>
        public DownloadError DownloadError
        {
            get { return downloadError; }
            set { downloadError = value; }
        }

        /// <summary>
        /// Gets the download error data.
        /// </summary>
        /// <value>
        /// The download error data.
        /// </value>
        public object DownloadErrorData
        {
            get { return downloadErrorData; }
            set { downloadErrorData = value; }
        }
    }
}

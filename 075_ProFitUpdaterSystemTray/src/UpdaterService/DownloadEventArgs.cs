/*
 * Carries the Guid of the update a download relates to, as general event data. The id goes into a
 * private field that is exposed through a property with a public getter and setter.
 */
using System;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    [Serializable]
    /// <summary>
    /// Download Event Arguments
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class DownloadEventArgs : EventArgs
    {
        private Guid updateId;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadEventArgs" /> class.
        /// </summary>
        /// <param name="updateId">The update id associated with the download.</param>
        public DownloadEventArgs(Guid updateId)
        {
            // The id is stored unchanged. Guid.Empty is not rejected.
            UpdateId = updateId;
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
    }
}

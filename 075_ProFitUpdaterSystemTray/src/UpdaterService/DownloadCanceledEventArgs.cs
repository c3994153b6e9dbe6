/*
 * Carries the Guid of an update whose download was canceled, as event data. The id is stored in a
 * private field behind a property with a public getter and setter.
 */
using System;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    [Serializable]
    /// <summary>
    /// Download Canceled Event Arguments
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class DownloadCanceledEventArgs : EventArgs
    {
        private Guid updateId;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadCanceledEventArgs" /> class.
        /// </summary>
        /// <param name="updateId">The update id.</param>
        public DownloadCanceledEventArgs(Guid updateId)
        {
            // The id is stored as given, with no check. Guid.Empty is kept like any other value.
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

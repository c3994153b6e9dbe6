/*
 * Carries one unsigned bit-rate value as the payload of an all-downloads-complete event. The value
 * is set once in the constructor and stays publicly settable afterwards.
 */
using System;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    [Serializable]
    /// <summary>
    /// All Downloads Complete Event Arguments
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class AllDownloadsCompleteEventArgs : EventArgs
    {
        private uint bitRate;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllDownloadsCompleteEventArgs" /> class.
        /// </summary>
        /// <param name="bitRate">The bit rate.</param>
        public AllDownloadsCompleteEventArgs(uint bitRate)
        {
            // The constructor assigns through the public property. Any uint is accepted unchecked,
            // including zero.
            BitRate = bitRate;
        }

        /// <summary>
        /// Gets the bit rate.
        /// </summary>
        /// <value>
        /// The bit rate.
        /// </value>
        public uint BitRate
        {
            get { return bitRate; }
            set { bitRate = value; }
        }
    }
}

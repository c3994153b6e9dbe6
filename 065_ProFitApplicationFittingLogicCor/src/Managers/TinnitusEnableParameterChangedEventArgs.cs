using System;

namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// Class containing data for tinnitus pausing state changed event arguments
    /// </summary>
    public class TinnitusEnableParameterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a boolean to indicate whether tinnitus stimulus is playing.
        /// </summary>
        public bool IsPlaying { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusEnableParameterChangedEventArgs"/> class
        /// with the supplied playing state.
        /// </summary>
        /// <param name="playing">Boolean to indicate whether tinnitus stimulus is playing.</param>
        public TinnitusEnableParameterChangedEventArgs(bool playing)
        {
            // The event raises this value as given, without checking it against the device, so it
            // reflects whatever state the sender passed in.
            IsPlaying = playing;
        }
    }
}

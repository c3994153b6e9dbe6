namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    /// <summary>
    /// Represents the current state of the Automatic Gain Acclimation system.
    /// </summary>
    public enum AutomaticGainAcclimationState
    {
        /// <summary>
        /// Automatic Gain Acclimation is being setup.
        /// </summary>
        Setup,

        /// <summary>
        /// Automatic Gain Acclimation has been setup and is currently running.
        /// </summary>
        Running,

        /// <summary>
        /// Automatic Gain Acclimation has been setup and is currently paused. 
        /// </summary>
        Paused,

        /// <summary>
        /// Automatic Gain Acclimation is not enabled.
        /// </summary>
        Off,

        /// <summary>
        /// Automatic Gain Acclimation is complete. 
        /// </summary>
        Complete,

        // the states the gain acclimation and experience manager views (096) name
        InProgress = 5,
        Done = 6,
        Disabled = 7,
        Acclimating = 8,
        Acclimated = 9,
        Consent = 10,
        TimingCountdown = 11,
        TimingWearOnly = 12,
        Finished = 13,
        Accliming = 14,
        Maximum = 15,
        Completed = 16,
        Default = 17,
    }
}

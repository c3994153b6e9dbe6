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

        // the states the gain acclimation and experience manager views (096) name: those that are
        // the feature's own states joined to them, the others values of their own
        InProgress = Running,
        Done = Complete,
        Disabled = Off,
        Acclimating = Running,
        Acclimated = 9,
        Consent = 10,
        TimingCountdown = 11,
        TimingWearOnly = 12,
        Finished = Complete,
        Accliming = Running,
        Maximum = 15,
        Completed = Complete,
        Default = 17,
    }
}

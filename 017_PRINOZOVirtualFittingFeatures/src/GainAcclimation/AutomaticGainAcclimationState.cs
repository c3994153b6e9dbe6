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
    }
}

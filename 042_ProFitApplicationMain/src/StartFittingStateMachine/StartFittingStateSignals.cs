namespace ProFit.Application.Main.StartFittingStateMachine
{
    /// <summary>
    /// Possible signals cited by the states to indicate their operation outcome, or provide additional information.
    /// </summary>
    public enum StartFittingStateSignals
    {
        /// <summary>
        /// States add these to IStartFittingStateMachine.Flags.
        /// </summary>
        StartedFromActiveSession,
        PreparedForLiveSession,
        SkipPairingConflict,
        /// <summary>
        /// Best fit is signalled per side, so either or both sides can get it.
        /// </summary>
        ApplyBestFitLeft,
        ApplyBestFitRight
    }
}

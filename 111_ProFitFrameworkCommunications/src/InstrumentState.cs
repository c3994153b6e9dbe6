namespace ProFit.Framework.Communications
{
    /// <summary>
    /// NotConnected is 0 and is the default. Unknown and Recovery are separate from Error.
    /// </summary>
    public enum InstrumentState
    {
        NotConnected,
        Connected,
        Fitting,
        ReadingInProgress,
        ProgrammingInProgress,
        Error,
        Unknown,
        Recovery,

        // The device model's spelling of the fitting state.
        InFitting = Fitting,

        // 105 Toast: the discovery view models' names of another version, joined to the states the device model gives:
        //  connecting is the recovery's reconnection, the other connected states the fitting, reading and programming ones
        Disconnected = NotConnected,
        Connecting = Recovery,
        Searching = ProgrammingInProgress,
        Loading = ReadingInProgress,
        FittingDispensingOnly = Fitting,
    }
}

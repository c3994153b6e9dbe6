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

        // 105 Toast: the discovery view models' names of another version (joined to the declared ones where the meaning matches; the rest take the next numbers)
        Disconnected = NotConnected,
        Connecting = 8,
        Searching = 9,
        Loading = 10,
        FittingDispensingOnly = 11,
    }
}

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
        InFitting = Fitting
    }
}

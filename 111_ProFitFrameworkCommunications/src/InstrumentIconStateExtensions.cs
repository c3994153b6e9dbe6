namespace ProFit.Framework.Communications;

/// <summary>
/// <see cref="InstrumentState"/> extension methods.
/// </summary>
public static class InstrumentIconStateExtensions
{
    #region Public Methods

    /// <summary>
    /// Determines whether the specified status is any indication of a live instrument, or just connected instrument.
    /// </summary>
    /// <param name="status">The status to check.</param>
    /// <returns><c>True</c> if the specified status is any indication of a live instrument, or just connected instrument, <c>False</c> otherwise.</returns>
    public static bool IsLive(this InstrumentState status)
    {
        return status is InstrumentState.Connected
                      or InstrumentState.Fitting
                      or InstrumentState.ReadingInProgress
                      or InstrumentState.ProgrammingInProgress;
    }
    #endregion
}

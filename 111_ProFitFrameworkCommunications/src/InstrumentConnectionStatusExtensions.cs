namespace ProFit.Framework.Communications;

/// <summary>
/// <see cref="InstrumentConnectionStatus"/> extension methods.
/// </summary>
public static class InstrumentConnectionStatusExtensions
{
    #region Public Methods

    /// <summary>
    /// Determines whether the specified instrument connection status is a connected instrument.
    /// </summary>
    /// <param name="status">The status to check.</param>
    /// <returns><c>True</c> if this instrument connection status is any indication of a connected instrument, <c>False</c> otherwise.</returns>
    public static bool IsConnected(this InstrumentConnectionStatus status)
    {
        return status == InstrumentConnectionStatus.Connected;
    }

    #endregion
}

namespace ProFit.Framework.Communications;

/// <summary>
/// <see cref="FittingConnectionStatus"/> extension methods.
/// </summary>
public static class FittingConnectionStatusExtensions
{
    #region Public Methods

    /// <summary>
    /// Determines whether the specified status is any indication of an active fitting.
    /// </summary>
    /// <param name="status">The status to check.</param>
    /// <returns><c>True</c> if the specified status is any indication of an active fitting, <c>False</c> otherwise.</returns>
    public static bool IsInFitting(this FittingConnectionStatus status)
    {
        switch (status)
        {
            case FittingConnectionStatus.NotConnected:
            case FittingConnectionStatus.Connected:
                return false;
        }

        return true;
    }

    /// <summary>
    /// Determines whether the specified status is any kind of connection.
    /// </summary>
    /// <param name="status">The status to check.</param>
    /// <returns><c>True</c> if the specified status is any kind of connection, <c>False</c> otherwise.</returns>
    public static bool IsConnected(this FittingConnectionStatus status)
    {
        switch (status)
        {
            case FittingConnectionStatus.Connected:
            case FittingConnectionStatus.ConnectedInFitting:
                return true;
        }

        return false;
    }

    #endregion
}

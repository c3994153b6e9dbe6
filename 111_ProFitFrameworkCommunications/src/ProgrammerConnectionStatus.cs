namespace ProFit.Framework.Communications
{
    /// <summary>
    /// ConnectedButNotReady is 0, so an unset status is not Ready.
    /// </summary>
    public enum ProgrammerConnectionStatus
    {
        ConnectedButNotReady,
        Ready,
        NotConnected,
        Error,
        Connecting,
    }
}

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

        // 105 Toast: the discovery view models' names of another version (joined to the declared ones where the meaning matches)
        Disconnected = NotConnected,
        Connected = Ready,
        ConnectionInUse = 5,
    }
}

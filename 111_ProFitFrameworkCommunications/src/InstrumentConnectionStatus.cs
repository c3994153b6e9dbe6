namespace ProFit.Framework.Communications
{
    /// <summary>
    /// NotConnected is 0 and is the default.
    /// </summary>
    public enum InstrumentConnectionStatus
    {
        NotConnected,
        Connected,
        Error,

        // 065: its names for (dis)connected; the library mode: a value of its own
        Disconnected = NotConnected,
        OnboardConnected = Connected,
        Qualified = Connected,
        ConnectedLibraryMode = 3,
    }
}

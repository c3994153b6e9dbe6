namespace ProFit.Framework.Communications
{
    /// <summary>
    /// NotConnected is 0 and is the default.
    /// </summary>
    public enum InstrumentConnectionStatus
    {
        NotConnected,
        Connected,
        Error
    }
}

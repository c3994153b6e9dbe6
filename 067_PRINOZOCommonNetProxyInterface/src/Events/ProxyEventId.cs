namespace PRINOZO.Common.NetProxyInterface.Events
{
    /// <summary>
    /// Events the proxy server raises on the event stream; sent as two bytes.
    /// </summary>
    public enum ProxyEventId : ushort
    {
        LogEntry,
        NoahLinkWiredBatteryLow,
        NoahLinkWiredChannelError,
        NoahLinkWiredPowerOff,
        NoahLinkWiredSystemError,
    }
}

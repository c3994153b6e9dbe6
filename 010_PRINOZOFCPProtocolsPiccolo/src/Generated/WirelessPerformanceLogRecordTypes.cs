namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The record type held in the top two bits of a wireless performance log record, numbered as
    /// the battery usage log numbers its own record types.
    /// </summary>
    public enum WirelessPerformanceLogRecordTypes : int
    {
        Periodic = 0x0,
        Startup = 0x1,
    }
}

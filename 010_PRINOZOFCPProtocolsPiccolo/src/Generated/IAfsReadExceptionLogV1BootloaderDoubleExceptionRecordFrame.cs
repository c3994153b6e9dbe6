namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The frame as the decoder hands it out: its fields and views come from its base frame.
    /// </summary>
    public interface IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame : IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame
    {
    }
}

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Builds the header of a slave command: command code, memory bank or sub command, byte count and word address.
    /// </summary>
    public interface ISlaveCommandFormattingStrategy
    {
        int SlaveCommandHeaderByteLength { get; }
        int MaximumTransferLength { get; }
        byte[] CreateSlaveCommandBuffer(byte commandCode, byte subCommandCode, uint subCommandDataLength, int targetOffsetInWords, byte readDelayInMicroSeconds = 0);
    }
}

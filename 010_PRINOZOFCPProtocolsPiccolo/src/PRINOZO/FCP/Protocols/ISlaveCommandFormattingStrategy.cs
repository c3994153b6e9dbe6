namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Builds the header of a slave command: command code, memory bank, byte count and word address.
    /// </summary>
    public interface ISlaveCommandFormattingStrategy
    {
        int SlaveCommandHeaderByteLength { get; }
        int MaximumTransferLength { get; }
        byte[] CreateSlaveCommandBuffer(byte slaveCommandCode, byte memoryBankId, uint byteCount, int targetWordAddress, byte dspInterrupt = 0);
    }
}

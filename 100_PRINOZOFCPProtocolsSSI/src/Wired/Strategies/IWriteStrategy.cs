using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies
{
    /// <summary>
    /// One way of writing dirty ranges; it returns null when it cannot carry out the write.
    /// </summary>
    public interface IWriteStrategy
    {
        IWriteTransaction CreateWriteTransactionIfValid(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify);
    }
}

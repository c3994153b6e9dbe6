using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies
{
    /// <summary>
    /// Reads the given address ranges of a memory bank, choosing how to split them into device reads.
    /// </summary>
    public interface IReadStrategy
    {
        BufferSegmentCollection Read(MemoryIdentifier targetMemory, AddressRangeCollection rangesToRead, bool verify);
        Task<BufferSegmentCollection> ReadAsync(MemoryIdentifier targetMemory, AddressRangeCollection rangesToRead, bool verify);
    }
}

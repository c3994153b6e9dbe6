/*
 * Writes buffer segments into a target memory, either blocking or awaitable, while IsSupportedFor
 * tells which memories are accepted; execution-overhead estimation comes from the base interface.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ISetParametersCommand : ICanEstimateCommandExecutionOverhead
    {
        void SetParameters(MemoryIdentifier targetMemory, BufferSegmentCollection bufferSegments);
        Task SetParametersAsync(MemoryIdentifier targetMemory, BufferSegmentCollection bufferSegments);
        bool IsSupportedFor(MemoryIdentifier targetMemory);
    }
}

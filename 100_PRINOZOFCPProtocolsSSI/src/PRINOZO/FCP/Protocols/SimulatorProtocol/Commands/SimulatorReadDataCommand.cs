/*
 * Plain read command for the simulator. Every read, whether sync or async, yields a new
 * zero-filled array of lengthBytes bytes regardless of bank or offset, and the overhead estimate
 * is zero.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class SimulatorReadDataCommand : IReadDataCommand, ICanEstimateCommandExecutionOverhead
    {
        public byte[] Read(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            return new byte[lengthBytes];
        }

        /// <summary>
        /// Allocates its own array instead of calling Read; both give the same all-zero result.
        /// </summary>
        public Task<byte[]> ReadAsync(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            return Task.FromResult(new byte[lengthBytes]);
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            return 0;
        }
    }
}

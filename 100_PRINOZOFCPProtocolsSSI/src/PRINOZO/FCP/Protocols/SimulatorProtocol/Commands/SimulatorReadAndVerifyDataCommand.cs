/*
 * Read-and-verify command for the simulator. It ignores the bank and the offset and returns a
 * fresh zero-filled array of the requested length, with zero estimated overhead.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    internal class SimulatorReadAndVerifyDataCommand : IReadAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead
    {
        /// <summary>
        /// A negative length makes the array allocation throw OverflowException.
        /// </summary>
        public byte[] Read(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            return new byte[lengthBytes];
        }

        public Task<byte[]> ReadAsync(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
        {
            return Task.FromResult(new byte[lengthBytes]);
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            return 0;
        }
    }
}

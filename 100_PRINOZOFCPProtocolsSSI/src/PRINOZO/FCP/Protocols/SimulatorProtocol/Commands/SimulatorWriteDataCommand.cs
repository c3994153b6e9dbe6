/*
 * Plain write command for the simulator that accepts and drops any buffer, bank and offset and
 * completes at once. Nothing it receives can be read back through the zero-filled read commands.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    internal class SimulatorWriteDataCommand : IWriteDataCommand, ICanEstimateCommandExecutionOverhead
    {
        public void Write(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Zero overhead for any memory and any ranges.
        /// </summary>
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            return 0;
        }
    }
}

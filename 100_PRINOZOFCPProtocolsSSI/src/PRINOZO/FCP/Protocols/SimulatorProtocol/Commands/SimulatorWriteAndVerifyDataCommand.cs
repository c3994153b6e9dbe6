/*
 * Write-and-verify command for the simulator that discards every write. Write returns at once,
 * WriteAsync returns an already completed task, and the overhead estimate is zero.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    internal class SimulatorWriteAndVerifyDataCommand : IWriteAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead
    {
        /// <summary>
        /// The buffer is never read, so even a null buffer returns without error.
        /// </summary>
        public void Write(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset)
        {
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset)
        {
            return Task.CompletedTask;
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            return 0;
        }
    }
}

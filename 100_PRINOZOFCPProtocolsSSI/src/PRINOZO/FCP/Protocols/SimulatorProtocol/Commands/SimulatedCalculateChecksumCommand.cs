/*
 * Checksum command for the simulator. Both the checksum calculation and the overhead estimate
 * throw NotImplementedException on every call, whatever arguments they are given, so only holding
 * this command works, not calling it.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class SimulatedCalculateChecksumCommand : ICalculateChecksumCommand, ICanEstimateCommandExecutionOverhead
    {
        public int CalculateChecksum(MemoryIdentifier memoryBank, int wordAddress, int byteCount)
        {
            throw new System.NotImplementedException();
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            throw new System.NotImplementedException();
        }
    }
}

/*
 * Computes, synchronously, a checksum of byteCount bytes starting at a word address in one memory
 * bank.
 */
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ICalculateChecksumCommand : ICanEstimateCommandExecutionOverhead
    {
        int CalculateChecksum(MemoryIdentifier memoryBank, int wordAddress, int byteCount);
    }
}

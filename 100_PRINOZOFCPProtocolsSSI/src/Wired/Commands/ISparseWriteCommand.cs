/*
 * Writes individual address and byte pairs into a target memory, while IsSupportedFor reports
 * accepted memories; overhead estimation comes from the base interface.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ISparseWriteCommand : ICanEstimateCommandExecutionOverhead
    {
        void SparseWrite(MemoryIdentifier targetMemory, IEnumerable<AddressBytePair> addressValuePairs);
        bool IsSupportedFor(MemoryIdentifier targetMemory);
    }
}

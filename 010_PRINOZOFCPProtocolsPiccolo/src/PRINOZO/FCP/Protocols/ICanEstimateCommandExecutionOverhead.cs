/*
 * Estimates the execution overhead of commands for a target memory and a set of address ranges.
 */
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols {
    public interface ICanEstimateCommandExecutionOverhead {
        double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges);
    }
}

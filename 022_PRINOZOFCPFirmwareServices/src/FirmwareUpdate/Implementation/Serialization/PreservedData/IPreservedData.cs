/*
 * Holds the memory blocks to exclude and the parameters to preserve, both as settable sequences.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;
using System.Collections;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData
{
    public interface IPreservedData
    {
        IEnumerable<ExcludedMemoryBlockEntity> ExcludedMemoryBlocks { get; set; }
        IEnumerable<ParameterIdentifier> PreservedParameters { get; set; }
    }
}

/*
 * Contract for building a parameter definition from a memory bank, block and firmware parameter;
 * the bit-indexed variant yields several definitions, each paired with a string.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public interface IParameterDefinitionFactory
    {
        ParameterDefinition CreateParameterDefinition(MemoryBank bank, MemoryBlock block, FirmwareParameter parameter);
        IEnumerable<Tuple<string, ParameterDefinition>> CreateBitIndexedParameterDefinitions(MemoryBank bank, MemoryBlock block, BitIndexedParameter parameter);
    }
}

/*
 * Plain holder of public fields describing parameter memory state: presets, mirrored buffers and
 * pairs, memory banks, dual-image block relationships, address ranges and definitions by key. Only
 * MirroredParameterPairs starts initialized; every other field stays null until assigned.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public class ParameterState
    {
        public IReadOnlyList<int> AvailablePresetIndices;
        public IEnumerable<MirroredBufferArea> MirroredBuffers;
        public Dictionary<string, MemoryBank> MemoryBanksByName;
        public readonly List<MirroredParameterPair> MirroredParameterPairs = new();
        public Dictionary<string, string> DualImageBlockRelationships;
        public Dictionary<string, AddressRangeCollection> TransientAddressRanges;
        public Dictionary<string, AddressRangeCollection> PresetChangeModifiedRanges;
        public Dictionary<ParameterKey, ParameterDefinition> DefinitionsByParameterKey;
    }
}

/*
 * Pairs firmware metadata with a configuration version and offers a lookup of memory blocks by
 * name across all memory banks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public sealed class MetadataTransformationContext
    {
        private Dictionary<string, MemoryBlock> _blockNameMap;

        public FirmwareConfigurationVersion Version { get; }

        public FirmwareMetadata Metadata { get; }

        public Dictionary<string, MemoryBlock> BlockNameMap
        {
            get
            {
                if (_blockNameMap == null)
                {
                    // Built on first read and cached; names compare ignoring case, and when banks
                    // repeat a name the first block in bank order is kept, so "Main" and "MAIN" in
                    // two banks both map to the first one.
                    _blockNameMap = new Dictionary<string, MemoryBlock>(StringComparer.OrdinalIgnoreCase);
                    foreach (var block in Metadata.MemoryBanks.SelectMany(bank => bank.MemoryBlocks))
                    {
                        if (!_blockNameMap.ContainsKey(block.Name))
                        {
                            _blockNameMap.Add(block.Name, block);
                        }
                    }
                }

                return _blockNameMap;
            }
        }

        public MetadataTransformationContext(FirmwareMetadata metadata, FirmwareConfigurationVersion version)
        {
            // Both arguments pass through ThrowIfNull before being stored.
            Version = version.ThrowIfNull(nameof(version));
            Metadata = metadata.ThrowIfNull(nameof(metadata));
        }
    }
}

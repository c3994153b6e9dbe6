/*
 * Builds the list of mirrored buffer areas for firmware metadata. Each memory block of a
 * non-volatile bank that ParameterDefinitionStorage pairs with another block becomes a pair of
 * byte ranges, and pairs are merged wherever MirroredBufferArea.Merge allows. Unknown bank sizes
 * are filled in along the way, and the finished list replaces metadata.MirroredRanges.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.PostProcessing
{
    public class MirroredRangeCalculator : IMetadataPostProcessor
    {
        public void UpdateMetadataProperties(FirmwareMetadata metadata, FirmwarePlatform platform)
        {
            // A null metadata object and a null bank list both lead to the same
            // ArgumentNullException.
            if (metadata?.MemoryBanks == null)
            {
                throw new ArgumentNullException(nameof(metadata), "Metadata object cannot be null.");
            }

            var mirroredBufferAreas = new List<MirroredBufferArea>();
            foreach (var bank in metadata.MemoryBanks)
            {
                // A zero size is taken as unknown and set to the furthest byte end of any block,
                // counted from the bank address. Banks without blocks keep zero. Example: Address
                // 0, WordSize 2, and a block at Offset 10 with 4 words of 2 bytes gives 0 + 20 + 8
                // = 28.
                if(bank.SizeInBytes == 0 && bank.MemoryBlocks.Any())
                {
                    bank.SizeInBytes = bank.MemoryBlocks.Max(block => (bank.Address * bank.WordSize) + (block.Offset * bank.WordSize) + (block.SizeInWords * block.BytesPerWord));
                }

                foreach (var memoryBlock in bank.MemoryBlocks)
                {
                    // The lookup runs for every block, but results for volatile banks are ignored
                    // by the check below.
                    var mirrorAddress = ParameterDefinitionStorage.GetMirroredBlockFor(metadata, bank, memoryBlock);
                    if (!bank.IsVolatile && mirrorAddress != null)
                    {
                        var nvmBank = mirrorAddress.Item1;
                        var nvmBlock = mirrorAddress.Item2;
                        // Both ranges are in bytes. The start is the block's word offset times its
                        // own bank's word size, and the length is words times bytes per word, each
                        // cast to int.
                        var mirrorAddresses = new MemoryAddressRange(bank.Name, new AddressRange((int)memoryBlock.Offset * bank.WordSize, (int)(memoryBlock.SizeInWords * memoryBlock.BytesPerWord)));
                        var nvmAddresses = new MemoryAddressRange(nvmBank.Name, new AddressRange((int)nvmBlock.Offset * nvmBank.WordSize, (int)(nvmBlock.SizeInWords * nvmBlock.BytesPerWord)));

                        var partialMirroredBufferArea = new MirroredBufferArea(mirrorAddresses, nvmAddresses);

                        AddOrMergeIntoList(mirroredBufferAreas, partialMirroredBufferArea);
                    }
                }
            }

            // The list is assigned even when empty, so any earlier MirroredRanges are always
            // replaced.
            metadata.MirroredRanges = mirroredBufferAreas;
        }

        /// <summary>
        /// Replaces the first existing entry for which Merge returns non-null with the merged area,
        /// or appends the new area when none does. At most one merge happens per call, so entries
        /// already in the list are not merged with each other afterwards.
        /// </summary>
        private static void AddOrMergeIntoList(IList<MirroredBufferArea> mirroredBuffers, MirroredBufferArea areaToAdd)
        {
            for (var x = 0; x < mirroredBuffers.Count; x++)
            {
                var mergedArea = MirroredBufferArea.Merge(mirroredBuffers[x], areaToAdd);
                if (mergedArea != null)
                {
                    mirroredBuffers[x] = mergedArea;
                    return;
                }
            }

            mirroredBuffers.Add(areaToAdd);
        }
    }
}

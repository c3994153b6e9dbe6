/*
 * Maps parameter keys and block names from firmware onto the names used in firmware metadata.
 * ExpandParameterKey turns one key into the keys that really exist: one per numbered block for
 * preset-based blocks, or the exact name when the block holds it. Failing that, it tries the
 * tilde-prefixed names ending with the key name, and then a same-named parameter elsewhere in the
 * bank whose bytes lie inside the requested block. GetMetadataBlockName finds a block ignoring
 * case and follows a mirrored block that has no layout of its own. Lookups that find nothing throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.TeldeLia.Parameters.Conversion.NameResolvers
{
    public static class FirmwareMetadataBackedNameResolver
    {
        public static ParameterKey[] ExpandParameterKey(FirmwareMetadata metadata, ParameterKey key)
        {
            // Blocks from all banks are flattened, so block names are matched without regard to
            // the key's bank.
            var memoryBlocks = metadata.MemoryBanks.SelectMany(bank => bank.MemoryBlocks).ToArray();

            if (MemoryBlockPresetProvider.Common.IsPresetBasedMemoryBlockPrefix(key.MemoryBlock))
            {
                // The block is preset specific, so we need to add the missing preset.
                var indices = AvailableMemoryIndices(memoryBlocks, key.MemoryBlock);

                // Example: blocks named Foo1 and Foo3 give indices 0 and 2. Adding 1 back yields
                // keys for Foo1 and Foo3 with the same bank and name, and no matching block yields
                // an empty array.
                return indices.Select(id => new ParameterKey(key.MemoryBank, key.MemoryBlock + (id + 1), key.Name)).ToArray();
            }

            // Single throws unless exactly one block has this exact, case-sensitive name. The
            // parameter is then sought first among plain parameters and then among bit-indexed
            // ones.
            var block = memoryBlocks.Single(b => b.Name == key.MemoryBlock);
            var matchingName = block.Parameters.SingleOrDefault(param => param.Name == key.Name)?.Name ?? block.BitIndexedParameters.SingleOrDefault(param => param.Name == key.Name)?.Name;

            if (matchingName == null)
            {
                // A tilde parameter matches when its name ends with the key name, ignoring case,
                // so a key named Gain matches both ~Gain and ~InputGain, and all matches are
                // returned.
                var specialParameters = block.Parameters.Where(param =>
                                                                   param.Name[0] == '~' &&
                                                                   param.Name.EndsWith(key.Name, StringComparison.OrdinalIgnoreCase))
                                             .Select(param => new ParameterKey(key.MemoryBank, key.MemoryBlock, param.Name)).ToArray();

                if (specialParameters.Length != 0)
                {
                    return specialParameters;
                }

                // There was no specialized parameter (ie. the ~ paramter name stored inside the pointee block),
                // so let's try to see if this parameter name simply travelled from another block through a mark
                // pointer. If not, let's throw an exception.
                var duplicateParameter = FindDuplicateParameter(metadata, block, key.Name);

                if (duplicateParameter == null)
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"The parameter {key.MemoryBlock}:{key.Name} was not found in any firmware metadata."));
                }

                return new[] { duplicateParameter };
            }

            return new[] { new ParameterKey(key.MemoryBank, key.MemoryBlock, matchingName) };
        }

        public static string GetMetadataBlockName(FirmwareMetadata metadata, string firmwareBlockName)
        {
            // Preset-based names are returned unchanged, without any check against the metadata.
            if (MemoryBlockPresetProvider.Common.IsPresetBasedMemoryBlockPrefix(firmwareBlockName))
            {
                // Preset based memory blocks keep their firmware block name.
                return firmwareBlockName;
            }

            var block = metadata.MemoryBanks
                                .SelectMany(bank => bank.MemoryBlocks)
                                .SingleOrDefault(b => b.Name.Equals(firmwareBlockName, StringComparison.OrdinalIgnoreCase));

            if (block == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The memory block {firmwareBlockName} was not found in the firmware metadata of firmware configuration version {metadata.FirmwareConfigurationVersion}."));
            }

            // A block with neither plain nor bit-indexed parameters but with a mirrored block name
            // is replaced by the block it mirrors, found by exact name. Either way, the returned
            // name uses the metadata's spelling.
            if (block.Parameters.Count == 0 && block.BitIndexedParameters.Count == 0 && !string.IsNullOrWhiteSpace(block.MirroredBlock))
            {
                // Mirrored block with no memory layout of its own, use mirrored block memory layout instead.
                block = metadata.MemoryBanks.SelectMany(bank => bank.MemoryBlocks).Single(b => b.Name == block.MirroredBlock);
            }

            return block.Name;
        }

        /// <summary>
        /// For every block whose name starts with the prefix, ignoring case, collects the numeric
        /// suffix minus one. A suffix that is not an integer makes int.Parse throw.
        /// </summary>
        private static int?[] AvailableMemoryIndices(IList<MemoryBlock> blocks, string blockName)
        {
            var idList = new List<int?>();

            for (var i = 0; i < blocks.Count; i++)
            {
                if (!blocks[i].Name.StartsWith(blockName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                idList.Add(int.Parse(blocks[i].Name.Substring(blockName.Length), CultureInfo.InvariantCulture) - 1);
            }

            return idList.ToArray();
        }

        /// <summary>
        /// Searches the bank holding the parent block, in block order, for a parameter of the given
        /// name, ignoring case, whose byte range lies wholly inside the parent block's byte range.
        /// The first such block wins, and null means none fits.
        /// </summary>
        private static ParameterKey FindDuplicateParameter(FirmwareMetadata metadata, MemoryBlock parentBlock, string parameterName)
        {
            ParameterKey matchingParameter = null;

            MemoryBank parentBank = metadata.MemoryBanks.Single(bank => bank.MemoryBlocks.Any(block => ReferenceEquals(block, parentBlock)));

            foreach (var mBlock in parentBank.MemoryBlocks)
            {
                // SingleOrDefault throws if one block holds two parameters whose names differ only
                // in case.
                var matchingBlockParameter = mBlock.Parameters.SingleOrDefault(param => param.Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase));
                if (matchingBlockParameter == null)
                {
                    continue;
                }

                // Example: word size 2 and parent offset 10 give a start of 20, and 8 words of 2
                // bytes end the parent at 36. A parameter in a block at offset 12, with 2 bytes
                // per word, word offset 3 and 4 bytes, spans 30 to 34, so it lies inside and
                // matches.
                uint parentBlockMemoryStart = parentBank.WordSize * parentBlock.Offset;

                uint parameterStart = parentBank.WordSize * mBlock.Offset + (mBlock.BytesPerWord * matchingBlockParameter.WordOffset);
                uint parameterEnd = parameterStart + (uint)matchingBlockParameter.ByteSize;

                uint parentBlockEnd = parentBlockMemoryStart + (parentBlock.SizeInWords * parentBlock.BytesPerWord);

                if (parameterStart >= parentBlockMemoryStart && parameterEnd <= parentBlockEnd)
                {
                    matchingParameter = new ParameterKey(parentBank.Name, mBlock.Name, parameterName);

                    break;
                }
            }

            return matchingParameter;
        }
    }
}

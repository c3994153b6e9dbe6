/*
 * Decorates another metadata provider with one manufacturer data area block. For its identity, it
 * asks the version provider for the latest supported version for the firmware configuration and
 * fetches that version's memory block. It then takes the wrapped provider's metadata and merges
 * the block's parameters into the same-named block of a non-volatile bank. It shrinks that block's
 * size to fit and throws if the parameters would not fit. Chained instances each add their own
 * block to the metadata object passed outward.
 */
namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    using System;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework.Utils;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;

    public class ManufacturerDataAreaDefinition : IFirmwareMetadataProvider
    {
        private readonly IFirmwareMetadataProvider _wrappedProvider;

        private readonly IMdaBlockProvider _blockProvider;

        private readonly ICompatibleMdaVersionProvider _mdaVersionProvider;

        public MdaIdentity Identity { get; }

        public ManufacturerDataAreaDefinition(
            MdaIdentity identity,
            IMdaBlockProvider blockProvider,
            ICompatibleMdaVersionProvider mdaVersionProvider,
            IFirmwareMetadataProvider firmwareMetadataProvider)
        {
            Identity = identity;
            _blockProvider = blockProvider;
            _mdaVersionProvider = mdaVersionProvider;
            _wrappedProvider = firmwareMetadataProvider;
        }

        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger)
        {
            // The version and block lookups run before the wrapped provider, so a failure here
            // stops the chain before any inner provider runs.
            var chosenMdaVersion = _mdaVersionProvider.GetLatestSupportedVersion(Identity, firmwareConfig, logger);
            var retrievedBlock = _blockProvider.GetMdaMemoryBlock(Identity, chosenMdaVersion, logger);

            // The wrapped provider's metadata object is changed in place and is the object
            // returned.
            var metadata = _wrappedProvider.GetFirmwareMetadata(firmwareConfig, logger);
            AddMdaBlockToFirmwareMetadata(retrievedBlock, metadata);

            return metadata;
        }

        private static void AddMdaBlockToFirmwareMetadata(
            MemoryBlock retrievedBlock,
            FirmwareMetadata metadata)
        {
            // Banks are searched in order, and the first non-volatile bank with a block of the
            // same name is updated before returning. If no bank matches, the metadata is returned
            // unchanged without error.
            foreach (var bank in metadata.MemoryBanks.Where(bank => !bank.IsVolatile))
            {
                var metadataBlock = bank.MemoryBlocks.FirstOrDefault(block => retrievedBlock.Name == block.Name);
                if (metadataBlock != null)
                {
                    var lastParameterEndByteOffset = GetLastParameterEndByteOffset(retrievedBlock, metadataBlock.BytesPerWord);

                    // The limit is in bytes. For example, 8 words at 2 bytes per word allows end
                    // offsets up to 16.
                    if (lastParameterEndByteOffset <= metadataBlock.SizeInWords * metadataBlock.BytesPerWord)
                    {
                        // Parameters are appended to whatever the block already holds, without any
                        // duplicate check.
                        metadataBlock.Parameters.AddRange(retrievedBlock.Parameters);
                        metadataBlock.BitIndexedParameters.AddRange(retrievedBlock.BitIndexedParameters);

                        // The size is recomputed from the last end offset plus one (a bit-indexed
                        // end offset can name the byte of the last bit), never past the size checked
                        // above. For example, an end offset of 10 with 2 bytes per word gives
                        // ceil(11 / 2) = 6 words. The new size can be smaller than the original size.
                        metadataBlock.SizeInWords = Math.Min(metadataBlock.SizeInWords, (uint)Math.Ceiling((double)(lastParameterEndByteOffset + 1) / metadataBlock.BytesPerWord));
                        return;
                    }
                    else
                    {
                        throw new InvalidOperationException("MDA block definition must be smaller than block its associated with");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the largest end byte over both parameter lists. Bit-indexed parameters use
        /// EndByteOffset directly, and word parameters use WordOffset * bytesPerWord + ByteSize.
        /// For example, word 3 with 2 bytes per word and a size of 4 gives 6 + 4 = 10. A block with
        /// no parameters gives 0.
        /// </summary>
        public static long GetLastParameterEndByteOffset(MemoryBlock block, uint bytesPerWord)
        {
            long lastParameterByteOffset = 0;

            // This guard is needed because Max throws on an empty sequence.
            if (block.BitIndexedParameters.Any() || block.Parameters.Any())
            {
                lastParameterByteOffset = block.BitIndexedParameters.Select(parameter => (long)parameter.EndByteOffset)
                    .Concat(block.Parameters.Select(p => (p.WordOffset * bytesPerWord) + p.ByteSize))
                    .Max();
            }

            return lastParameterByteOffset;
        }
    }
}

/*
 * Wraps another IFirmwareMetadataProvider. It first asks the wrapped provider for metadata, then
 * deserializes a list of memory blocks from the stored file path with a YAX serializer set up
 * WithEncryption, and appends those blocks to one memory bank picked by platform. The metadata
 * object from the wrapped provider is changed in place and returned. The file is read again on
 * every call, with no caching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule
{
    public class DecryptionModuleFirmwareMetadataProvider : IFirmwareMetadataProvider
    {
        private readonly IFirmwareMetadataProvider _wrappedProvider;
        private readonly string _metadataFilePath;

        public DecryptionModuleFirmwareMetadataProvider(IFirmwareMetadataProvider wrappedProvider, string metadataFilePath)
        {
            if (wrappedProvider == null)
            {
                throw new ArgumentNullException(nameof(wrappedProvider));
            }

            if (metadataFilePath == null)
            {
                throw new ArgumentNullException(nameof(metadataFilePath));
            }

            _wrappedProvider = wrappedProvider;
            _metadataFilePath = metadataFilePath;
        }

        /// <summary>
        /// The platform used to choose the bank comes from the same configuration that is passed to
        /// the wrapped provider.
        /// </summary>
        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger)
        {
            return AddDecryptionBankToBlocks(
                _wrappedProvider.GetFirmwareMetadata(firmwareConfig, logger),
                firmwareConfig.FirmwarePlatform,
                logger);
        }

        private FirmwareMetadata AddDecryptionBankToBlocks(FirmwareMetadata metadata, FirmwarePlatform platform, ICategorizedLogger logger)
        {
            logger.Debug("Enabling decryption module blocks to firmware metadata.");

            // The file is deserialized before the platform is checked, so an unsupported platform
            // still reads the file before throwing ArgumentException.
            var serializer = new YaxSerializer<List<MemoryBlock>>().WithEncryption();
            List<MemoryBlock> decryptBlocks = serializer.DeserializeFromFile(_metadataFilePath);

            MemoryBank memoryBank;
            // Roxo places the module in XRAM and Galteto1 in PRAM; Single throws if that bank is
            // absent or named twice.
            switch (platform)
            {
                case FirmwarePlatform.Roxo:
                    memoryBank = metadata.MemoryBanks.Single(bank => bank.Name == MemoryIdentifier.Xram.Name);
                    break;

                case FirmwarePlatform.Mersenne:
                    memoryBank = metadata.MemoryBanks.Single(bank => bank.Name == MemoryIdentifier.Pram.Name);
                    break;

                default:
                    throw new ArgumentException("Cannot add decryption module metadata for this device.", nameof(platform));
            }

            // The blocks are added after the bank's existing blocks, with no check for overlapping
            // or duplicate blocks.
            memoryBank.MemoryBlocks.AddRange(decryptBlocks);

            return metadata;
        }
    }
}

using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// A firmware metadata provider.
    /// </summary>
    public class LizardBrainFirmwareMetadataProvider : IFirmwareMetadataProvider
    {
        /// <summary>
        /// Appends the lizard brain region to the EEPROM bank of whatever metadata the wrapped
        /// provider returns.
        /// </summary>
        private readonly ILizardBrain _lizardBrain;

        /// <summary>
        /// Initializes a new instance of the <see cref="LizardBrainFirmwareMetadataProvider"/> class.
        /// </summary>
        /// <param name="wrappedProvider">The wrapped provider.</param>
        /// <param name="lizardBrain">The <see cref="ILizardBrain"/>.</param>
        public LizardBrainFirmwareMetadataProvider(IFirmwareMetadataProvider wrappedProvider, ILizardBrain lizardBrain)
        {
            WrappedProvider = wrappedProvider;
            _lizardBrain = lizardBrain;
        }

        /// <summary>
        /// Gets the wrapped metadata provider.
        /// </summary>
        /// <value>The wrapped metadata provider.</value>
        public IFirmwareMetadataProvider WrappedProvider { get; }

        /// <inheritdoc/>
        public FirmwareMetadata GetFirmwareMetadata(
            FirmwareConfigurationVersion firmwareConfig,
            ICategorizedLogger logger)
        {
            // The wrapped provider's metadata object is changed in place and the same instance
            // returned.
            return SetupLizzardBlock(WrappedProvider.GetFirmwareMetadata(firmwareConfig, logger), firmwareConfig.FirmwarePlatform, logger);
        }

        private FirmwareMetadata SetupLizzardBlock(
            FirmwareMetadata metadata,
            FirmwarePlatform platform,
            ICategorizedLogger logger)
        {
            logger.Debug("Appending lizard brain location to firmware metadata.");
            // Offset and size come from the lizard brain in 8-bit words, so they count bytes.
            var memoryBlock = new MemoryBlock
            {
                Name = "EEPROM_LizardBrain",
                BitsPerWord = 8,
                Offset = _lizardBrain.StartWordAddress,
                SizeInWords = _lizardBrain.WordCount
            };

            // Single throws if the metadata has no EEPROM bank or more than one with that name.
            var memoryBank = metadata.MemoryBanks.Single(
                bank => bank.Name == MemoryIdentifier.Eeprom.Name);
            // Adds to the bank's block list on every call, so repeated calls on the same metadata
            // instance add the block again.
            memoryBank.MemoryBlocks.Add(memoryBlock);

            // This is a hack since PICCOLO does not write the LB CRC at the end of the LB block if MDA protection is
            // enabled
            if (platform.IsPiccolo())
            {
                // Extra block on Piccolo so that the region written under MDA protection is also
                // covered, since the lizard brain CRC is not at the block end there.
                var mdaMemoryBlock = new MemoryBlock
                {
                    Name = "EEPROM_LizardBrainMdaBlock",
                    BitsPerWord = 8,
                    Offset = 0xEA70,
                    SizeInWords = 0x81
                };
                memoryBank.MemoryBlocks.Add(mdaMemoryBlock);
            }

            return metadata;
        }
    }
}

/*
 * Decorates another firmware metadata provider: each request is forwarded to the wrapped provider,
 * and the returned metadata has the MirroredBlock link of every block in every memory bank set to
 * null before it is handed back.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// A firmware metadata provider.
    /// </summary>
    public class MirrorBreakingFirmwareMetadataProvider : IFirmwareMetadataProvider
    {
        private readonly IFirmwareMetadataProvider _wrappedProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="MirrorBreakingFirmwareMetadataProvider"/> class.
        /// </summary>
        /// <param name="wrappedProvider">The wrapped provider.</param>
        public MirrorBreakingFirmwareMetadataProvider(IFirmwareMetadataProvider wrappedProvider)
        {
            _wrappedProvider = wrappedProvider;
        }

        /// <inheritdoc/>
        public FirmwareMetadata GetFirmwareMetadata(
            FirmwareConfigurationVersion firmwareConfig,
            ICategorizedLogger logger)
        {
            // The metadata is changed in place and the same instance is returned, so any other
            // holder of that object also sees the cleared links.
            return ClearMirroredData(_wrappedProvider.GetFirmwareMetadata(firmwareConfig, logger), logger);
        }

        private static FirmwareMetadata ClearMirroredData(
            FirmwareMetadata metadata,
            ICategorizedLogger logger)
        {
            logger.Debug("Removing all mirrored block relationships from firmware metadata.");
            foreach (var bank in metadata.MemoryBanks)
            {
                foreach (var block in bank.MemoryBlocks)
                {
                    // Only the link is cleared; the blocks stay in their banks, so their names,
                    // offsets and sizes are unchanged.
                    block.MirroredBlock = null;
                }
            }

            return metadata;
        }
    }
}

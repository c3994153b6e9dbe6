/*
 * Builds firmware metadata by wrapping a base metadata provider in one
 * ManufacturerDataAreaDefinition decorator per MdaIdentity in MdaIdentity.All. Each decorator adds
 * its own manufacturer data area block to the metadata. GetFirmwareMetadata forwards to the
 * outermost decorator. CreateForSimulation builds every piece from a shared data path, cache and
 * directory service.
 */
namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.ComponentFramework.Utils;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using PRINOZO.Common.Serialization;

    public class DefaultMdaSet : IFirmwareMetadataProvider
    {
        private readonly IFirmwareMetadataProvider _decoratedProvider;

        public static DefaultMdaSet CreateForSimulation(
            ICommonDataPath commonDataPath,
            ICategorizedLogger categorizedLogger,
            IApplicationCache applicationCacheOverride = null,
            IDirectoryService directoryService = null)
        {
            // The same definitionProvider serves as the block provider and feeds the simulation
            // version provider. The same defaultMetadataProvider is both the innermost wrapped
            // provider and an input to the version provider. Null overrides are passed on
            // unchanged.
            var definitionProvider = new MdaBlockProvider(commonDataPath, categorizedLogger, directoryService, applicationCacheOverride: applicationCacheOverride);
            var defaultMetadataProvider = new DefaultFirmwareMetadataProvider(commonDataPath, applicationCacheOverride: applicationCacheOverride, directoryService: directoryService);

            return new DefaultMdaSet(definitionProvider, new SimulationMdaVersionProvider(definitionProvider, commonDataPath, defaultMetadataProvider, directoryService, applicationCacheOverride), defaultMetadataProvider);
        }

        public DefaultMdaSet(IMdaBlockProvider blockProvider, ICompatibleMdaVersionProvider mdaVersionProvider, IFirmwareMetadataProvider wrappedProvider)
        {
            _decoratedProvider = wrappedProvider;

            // Each pass wraps the previous result, so the last identity becomes the outermost
            // decorator. At call time, version and block lookups run from the outside in. Blocks
            // are added to the metadata from the inside out, which is MdaIdentity.All order. With
            // no identities, calls go straight to wrappedProvider.
            foreach (var identity in MdaIdentity.All)
            {
                _decoratedProvider = new ManufacturerDataAreaDefinition(identity, blockProvider, mdaVersionProvider, _decoratedProvider);
            }
        }

        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger)
        {
            return _decoratedProvider.GetFirmwareMetadata(firmwareConfig, logger);
        }
    }
}

/*
 * Builds simulated hearing aid controllers for firmware-update work from a fixed set of creation
 * data and configuration captured when the factory is constructed. The constructor validates its
 * dependencies and assembles, once, a default MDA value provider that reads from the virtual
 * hearing aid factory's common data path. Each call to CreateSimulatedHearingAidController
 * validates its own arguments and delegates to the shared HearingAidControllerFactory, combining
 * them with the stored state. Every controller created by one instance therefore shares the same
 * MDA value provider, patient data and target preferences.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate
{
    internal class SimulatedHearingAidControllerFactoryWithCreationData : ISimulatedHearingAidControllerFactory
    {
        private readonly HearingAidControllerCreationData _creationData;
        private readonly ILogicalParameterAccessConfiguration _logicalParameterAccessConfiguration;
        private readonly IDirectoryService _directoryService;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Built in the constructor instead of being injected, and reused by every controller this
        /// instance creates.
        /// </summary>
        private readonly ICompatibleDefaultMdaValueProvider _mdaValueProvider;

        public SimulatedHearingAidControllerFactoryWithCreationData(HearingAidControllerCreationData creationData,
            ILogicalParameterAccessConfiguration logicalParameterAccessConfiguration,
            IDirectoryService directoryService,
            ICategorizedLogger logger)
        {
            // Each dependency is checked here, so a null argument is reported at construction and
            // not on a later controller request.
            _creationData = creationData.ThrowIfNull(nameof(creationData));
            _logicalParameterAccessConfiguration = logicalParameterAccessConfiguration.ThrowIfNull(nameof(logicalParameterAccessConfiguration));
            _directoryService = directoryService.ThrowIfNull(nameof(directoryService));
            _logger = logger.ThrowIfNull(nameof(logger));

            // The same MdaBlockProvider instance goes to both the version provider and the value
            // provider, so both read MDA blocks through one object rooted at the common data path.
            var mdaBlockProvider = new MdaBlockProvider(creationData.VirtualHearingAidFactory.CommonDataPath, _logger);
            var mdaVersionProvider = new SimulationMdaVersionProvider(mdaBlockProvider,
                creationData.VirtualHearingAidFactory.CommonDataPath,
                new DefaultFirmwareMetadataProvider(creationData.VirtualHearingAidFactory.CommonDataPath));
            // Parameter names are resolved through a composite listing the default resolver ahead
            // of the fully qualified one.
            _mdaValueProvider = new SimulationDefaultMdaValueProvider(mdaVersionProvider, mdaBlockProvider,
                new CompositeParameterNameResolver(new IParameterNameResolver[]
                {
                    DefaultParameterNameResolver.Common,
                    FullyQualifiedParameterNameResolver.Common
                }));
        }

        /// <summary>
        /// Only the configuration key, firmware version and package id vary per call;
        /// manufacturingVariationPackageId defaults to 0 and is forwarded unchanged.
        /// </summary>
        public IHearingAidController CreateSimulatedHearingAidController(IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0)
        {
            hearingAidConfigurationKey.ThrowIfNull(nameof(hearingAidConfigurationKey));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            // The common data path is taken from the same virtual hearing aid factory that is
            // passed alongside it, and the logger handed on is the categorized logger's
            // ParentLogger.
            return HearingAidControllerFactory.Common.CreateForSimulation(
                hearingAidConfigurationKey: hearingAidConfigurationKey,
                commonDataPath: _creationData.VirtualHearingAidFactory.CommonDataPath,
                virtualHearingAidFactory: _creationData.VirtualHearingAidFactory,
                defaultMdaValueProvider: _mdaValueProvider,
                patientData: _creationData.PatientData,
                targetPreferences: _creationData.TargetPreferences,
                customTranslatorFactory: _logicalParameterAccessConfiguration.ValueTranslatorFactory,
                firmwareConfigurationVersion: firmwareConfigurationVersion,
                logger: _logger.ParentLogger,
                fittingServiceDiscoveryMechanism: _creationData.FittingServiceDiscovery,
                logicalFirmwareMetadataProvider: _logicalParameterAccessConfiguration.FirmwareMetadataProvider,
                directoryService: _directoryService,
                manufacturingVariationPackageId: manufacturingVariationPackageId);
        }
    }
}

/*
 * Builds the update state handed to each firmware updater: three factories that each create a
 * fresh MemoryBlockAndParameterAccess over the same parameter access configuration and logger. The
 * factories differ in metadata provider, conflict resolver and firmware configuration version. How
 * the first one is set up depends on whether a lizard brain is given and on the target platform.
 * The other two share one setup and differ only in using the source or the target configuration
 * version, with their metadata provider built by DecorateMetadataProvider as a stack of decorators
 * around the configured provider.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.ParameterMapping;
using System;
using ParameterIdentifier = PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    public class FirmwareUpdateStateProvider : IFirmwareUpdateStateProvider
    {
        private readonly ICategorizedLogger _logger;

        public FirmwareUpdateStateProvider(ICategorizedLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        public IFirmwareUpdateState CreateState(
            FirmwareVersion sourceVersion,
            FirmwareVersion targetVersion,
            FirmwareConfigurationVersion sourceConfigurationVersion,
            FirmwareConfigurationVersion targetConfigurationVersion,
            ILogicalParameterInterfaceVersion targetLogicalParameterInterfaceVersion,
            FirmwareConfigurationVersion lizardBrainConfigurationVersion,
            IDigitalParameterAccessConfiguration parameterAccessConfiguration,
            int? lizardBrainActiveBleApplicationImage,
            int? lizardBrainActiveBleParameterSection,
            ILizardBrain? lizardBrain = null)
        {
            Func<IMemoryBlockAndParameterAccess> sourceMemoryBlockFactory;
            // With a lizard brain, the first factory uses the lizard brain's own configuration
            // version and no conflict resolver factory, and it passes the configuration's metadata
            // provider undecorated.
            if (lizardBrain != null)
            {
                sourceMemoryBlockFactory = () => MemoryBlockAndParameterAccess.Create(
                    parameterAccessConfiguration: parameterAccessConfiguration,
                    logger: _logger,
                    overrideFirmwareMetadataProvider: parameterAccessConfiguration.FirmwareMetadataProvider,
                    useCaseName: "MemoryBlockAndParameterAccess",
                    conflictResolverFactory: null,
                    firmwareConfigVersion: lizardBrain.FirmwareConfigurationVersion);
            }
            else if (targetConfigurationVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Platform8))
            {
                // Without a lizard brain but with a target platform of Platform8 or later, the
                // resolver gets the active BLE image and section numbers exactly as passed in, and
                // the configuration version is the lizardBrainConfigurationVersion argument.
                sourceMemoryBlockFactory = () => MemoryBlockAndParameterAccess.Create(
                    parameterAccessConfiguration: parameterAccessConfiguration,
                    logger: _logger,
                    overrideFirmwareMetadataProvider: parameterAccessConfiguration.FirmwareMetadataProvider,
                    useCaseName: "MemoryBlockAndParameterAccess",
                    conflictResolverFactory: new DefaultParameterNameConflictResolverFactory(
                        parameterAccessConfiguration.Protocol,
                        lizardBrainActiveBleApplicationImage,
                        lizardBrainActiveBleParameterSection),
                    firmwareConfigVersion: lizardBrainConfigurationVersion);
            }
            else
            {
                // For older targets without a lizard brain no factory is built and the state
                // receives a null delegate, so invoking it would throw NullReferenceException.
                sourceMemoryBlockFactory = default!;
            }

            // The other two factories use the result of GetOppositeBleImageOrSectionNumber rather
            // than the active numbers themselves; both results are computed once here and captured
            // by both lambdas.
            var sourceAndTargetActiveBleApplicationImage =
                DualImageConflictResolverBase.GetOppositeBleImageOrSectionNumber(lizardBrainActiveBleApplicationImage);
            var sourceAndTargetActiveBleParameterSection =
                DualImageConflictResolverBase.GetOppositeBleImageOrSectionNumber(lizardBrainActiveBleParameterSection);
            // Each lambda builds a new access object per call, so DecorateMetadataProvider also
            // runs per call and wraps a new decorator chain; the two differ only in
            // firmwareConfigVersion, source version first and target version second.
            return new FirmwareUpdateStepsState(
                sourceVersion,
                targetVersion,
                targetConfigurationVersion,
                targetLogicalParameterInterfaceVersion,
                sourceMemoryBlockFactory,
                () => MemoryBlockAndParameterAccess.Create(
                    parameterAccessConfiguration: parameterAccessConfiguration,
                    logger: _logger,
                    overrideFirmwareMetadataProvider: DecorateMetadataProvider(parameterAccessConfiguration.FirmwareMetadataProvider, lizardBrain),
                    useCaseName: "MemoryBlockAndParameterAccess",
                    conflictResolverFactory: new DefaultParameterNameConflictResolverFactory(
                        parameterAccessConfiguration.Protocol,
                        sourceAndTargetActiveBleApplicationImage,
                        sourceAndTargetActiveBleParameterSection),
                    firmwareConfigVersion: sourceConfigurationVersion),
                () => MemoryBlockAndParameterAccess.Create(
                    parameterAccessConfiguration: parameterAccessConfiguration,
                    logger: _logger,
                    overrideFirmwareMetadataProvider: DecorateMetadataProvider(parameterAccessConfiguration.FirmwareMetadataProvider, lizardBrain),
                    useCaseName: "MemoryBlockAndParameterAccess",
                    conflictResolverFactory: new DefaultParameterNameConflictResolverFactory(
                        parameterAccessConfiguration.Protocol,
                        sourceAndTargetActiveBleApplicationImage,
                        sourceAndTargetActiveBleParameterSection),
                    firmwareConfigVersion: targetConfigurationVersion));
        }

        /// <summary>
        /// Wraps from the inside out: boot-address provider, then mirror-breaking provider, then,
        /// only with a lizard brain, the lizard-brain provider as outermost layer. Since each
        /// decorator asks its inner provider first, a request is answered by the configured
        /// provider, passes through the boot-address layer, has every mirrored-block link cleared,
        /// and only then gets the lizard brain EEPROM blocks appended, so those added blocks are
        /// never touched by the clearing.
        /// </summary>
        private static PRINOZO.Common.Parameters.FirmwareMetadataProvider.IFirmwareMetadataProvider DecorateMetadataProvider(
            PRINOZO.Common.Parameters.FirmwareMetadataProvider.IFirmwareMetadataProvider metadataProvider,
            ILizardBrain? lizardBrain)
        {
            metadataProvider = new BootAddressFirmwareMetadataProvider(metadataProvider);
            metadataProvider = new MirrorBreakingFirmwareMetadataProvider(metadataProvider);
            if (lizardBrain != null)
            {
                metadataProvider = new LizardBrainFirmwareMetadataProvider(metadataProvider, lizardBrain);
            }

            return metadataProvider;
        }
    }
}

/*
 * Builds a firmware update service for devices that are flashed with a primary and a secondary
 * image. Requests for package lists go straight to the injected agent factory. Creating a service
 * takes several steps: create an update agent for the package, read the device's current
 * application firmware and runtime configuration versions, resolve logical parameter definitions
 * for both the package's interface version and the host's, then hand all of it to a new
 * DualImageDeviceFirmwareUpdateService. The agent is disposed here only if a step after its
 * creation fails.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    /// Factory Service for creating firmware update services based on devices requiring dual (primary and secondary) image flashing.
    /// </summary>
    public class DualImageDeviceFirmwareUpdateFactoryService : IDeviceFirmwareUpdateFactoryService
    {
        //-=-=-=-=-=-=-=-=-=-=-=-
        #region Dependencies
        //-=-=-=-=-=-=-=-=-=-=-=-

        [NeedsDependency]
        private readonly IDeviceFirmwareUpdateAgentFactory _deviceFirmwareUpdateAgentFactory;

        /// <summary>
        /// This field and the other NeedsDependency fields are never assigned by the constructor,
        /// so they must be filled in before either public method runs; otherwise the first use
        /// throws a null reference.
        /// </summary>
        [NeedsDependency]
        private readonly ILogicalParameterAccessAndConfiguration _logicalParameterAccessAndConfiguration;

        [NeedsDependency]
        private readonly HearingAidControllerCreationData _creationData;

        [NeedsDependency]
        private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;

        [NeedsDependency]
        private readonly IDirectoryService _directoryService;

        [NeedsDependency]
        private readonly IFirmwareConfigurationCommand _firmwareConfigurationVersionCommand;

        [NeedsDependency]
        private readonly IFirmwareVersionCommand _firmwareVersionCommand;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Optional dependency that may stay null; the session check below tolerates that.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly FirmwareControlCreationData _firmwareControlCreationData;

        #endregion

        //-=-=-=-=-=-=-=-=-=-=-=-
        #region Fields
        //-=-=-=-=-=-=-=-=-=-=-=-

        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// May be null, because the constructor parameter defaults to null; it is passed unchanged
        /// to each created service.
        /// </summary>
        private readonly IUpgradePathSpecificOverridesFactory _upgradePathSpecificOverridesFactory;

        #endregion

        //-=-=-=-=-=-=-=-=-=-=-=-
        #region Class Lifecycle
        //-=-=-=-=-=-=-=-=-=-=-=-

        /// <summary>
        /// Creates new instance of <see cref="DualImageDeviceFirmwareUpdateFactoryService"/>.
        /// </summary>
        public DualImageDeviceFirmwareUpdateFactoryService(ICategorizedLogger logger,
                                                           IUpgradePathSpecificOverridesFactory upgradePathSpecificOverridesFactory = null)
        {            
            // The logger is the one mandatory constructor argument; ThrowIfNull hands back the
            // value so it can be stored in the same statement.
            _logger = logger.ThrowIfNull(nameof(logger));
            _upgradePathSpecificOverridesFactory = upgradePathSpecificOverridesFactory;
        }

        #endregion       

        //-=-=-=-=-=-=-=-=-=-=-=-
        #region IDeviceFirmwareUpdateFactoryService Implementation
        //-=-=-=-=-=-=-=-=-=-=-=-    
    
        /// <inheritdoc cref="IDeviceFirmwareUpdatePackageAssetsProvider.GetAvailableFirmwarePackageAssetsAsync(bool)"/>
        public Task<IReadOnlyCollection<IDeviceFirmwareUpdatePackage>> GetAvailableFirmwarePackageAssetsAsync(
            bool onlyReturnEncryptedBuilds = true)
        {
            // Pure delegation: encrypted-only filtering defaults to true and is decided entirely
            // by the agent factory.
            return _deviceFirmwareUpdateAgentFactory.GetAvailableFirmwarePackageAssetsAsync(onlyReturnEncryptedBuilds);
        }

        /// <inheritdoc/>
        public async Task<IDeviceFirmwareUpdateService> GetDeviceFirmwareUpdateServiceAsync(
            IDeviceFirmwareUpdatePackage updatePackage,
            ParcelDataByteLength applicationPackageMaxParcelLength = ParcelDataByteLength.TwoFiftySix,
            ParcelDataByteLength parameterScriptPackageMaxParcelLength = ParcelDataByteLength.TwoFiftySix,
            DeviceFirmwareUpdateConfiguration configuration = null)
        {
            // Checked before any agent exists, so a null package fails without leaving anything to
            // dispose.
            updatePackage.ThrowIfNull(nameof(updatePackage));

            // A new factory is built per call; both the target and the host definition lookups
            // below go through this one instance.
            var parameterScriptFactory = new LogicalParameterDefinitionAndInstantiationFactory(
                                                    _logicalParameterAccessAndConfiguration.Configuration.FirmwareMetadataProvider,
                                                    _logger);
            //
            // We want to be resilient to any prior images or script in the primary or secondary image (e.g., if the
            // device lost power mid DFU operation) and we also want to preserve fitting software / application use files as part
            // of this procedure since we don't yet know whether we'll finish onboard the AGC or not, and hence we can't safely 
            // share the AGC's mechanism for deleting existing files until we detect that the AGC is finished.
            //
            var agent = await _deviceFirmwareUpdateAgentFactory.CreateDeviceFirmwareUpdateAgentForPackageAsync(
                updatePackage,
                applicationPackageMaxParcelLength,
                parameterScriptPackageMaxParcelLength,
                PreservableFileCandidates.All,
                configuration
                ).ConfigureAwait(false);

            // The try block opens only after the agent exists; if
            // CreateDeviceFirmwareUpdateAgentForPackageAsync itself throws, there is no agent to
            // clean up.
            try
            {
                // Reads what is on the device before the service is built, so the service receives
                // the versions as they are before this update runs.
                var actualApplicationFirmwareVersion = await _firmwareVersionCommand.GetFirmwareVersionAsync(false).ConfigureAwait(false);
                var actualRuntimeConfigurationVersion = await _firmwareConfigurationVersionCommand.GetFirmwareConfigurationVersionAsync(false).ConfigureAwait(false);

                // Evaluates to true only when creation data is present and its session type equals
                // DualSession. For example, null creation data gives false, a null SessionType
                // gives false, and DualSession gives true. The result is passed as
                // isPcFittingSessionType.
                var isDualSessionMode = _firmwareControlCreationData?.SessionType?.Equals(FittingSessionType.DualSession) ?? false;
                // The host's own interface version, as opposed to the version carried by the
                // update package on the next line.
                var hostVersionOfCurrentLogicalParameterInterface = _logicalParameterAccessAndConfiguration.Configuration.LogicalParameterInterfaceVersion;
                var versionOfLogicalParameterInterfaceAssociatedWithUpdatePackage = updatePackage.LogicalParameterInterfaceVersion;
                // Definitions matching the package being installed; if the package and host
                // versions are equal, this lookup and the next one use the same version.
                var targetLogicalParameterDefinitionAndInstantiation = parameterScriptFactory.GetLogicalParameterDefinitionAndInstantiationForInterfaceVersion(versionOfLogicalParameterInterfaceAssociatedWithUpdatePackage);
                // Definitions matching the interface the host currently uses, so the service has
                // both the old and the new parameter layouts.
                var hostLogicalParameterDefinitionAndInstantiation = parameterScriptFactory.GetLogicalParameterDefinitionAndInstantiationForInterfaceVersion(hostVersionOfCurrentLogicalParameterInterface);

                // On success, the agent goes to the returned service and is not disposed here. The
                // directory service and the path-specific overrides factory are passed as named
                // optional arguments.
                return new DualImageDeviceFirmwareUpdateService(_creationData,
                                                                _hearingAidConfigurationAccess,
                                                                _logicalParameterAccessAndConfiguration,
                                                                targetLogicalParameterDefinitionAndInstantiation,
                                                                hostLogicalParameterDefinitionAndInstantiation,
                                                                agent,
                                                                actualRuntimeConfigurationVersion,
                                                                actualApplicationFirmwareVersion,
                                                                _fittingConfigurationFeature,
                                                                _logger,
                                                                configuration,
                                                                directoryServiceOverride: _directoryService,
                                                                isPcFittingSessionType: isDualSessionMode,
                                                                pathSpecificOverridesFactory: _upgradePathSpecificOverridesFactory);
            }
            catch
            {
                // Releases the agent when reading versions, resolving definitions or constructing
                // the service throws, so a failed call does not leave it open.
                agent.Dispose();
                // A bare throw rethrows the original exception with its stack trace intact after
                // the cleanup.
                throw;
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
    /// <summary>
    /// Lists update paths for the connected hearing aid and runs them. A device with a failed
    /// firmware update is offered only its recovery path. Fields marked with dependency attributes
    /// are not set by the constructor, so they must be filled before any member runs.
    /// </summary>
    public class ProductUpdateService : IProductUpdateService
    {
        [NeedsDependency]
        private readonly IApplicationCache _applicationCache;
        [SubMembersNeedDependencies]
        private readonly IDeviceBackupServiceFactory _deviceBackupServiceFactory;
        /// <summary>
        /// Optional, so it may be null. Its registered parameters are then passed to the updater as
        /// null.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly VirtualFitting.Features.Framework.Serialization.IReadOnlyParameterRegistry _sourceParameterRegistry;
        [SubMembersNeedDependencies]
        private readonly IFittingPostProcessingStepFactory _postProcessingStepFactory;
        [NeedsDependency]
        private readonly HearingAidControllerCreationData _hearingAidControllerData;
        [NeedsDependency] 
        private readonly IRecoverableFirmwareUpdateDetector _firmwareUpdateDetector;

        [SubMembersNeedDependencies] 
        private readonly IElectroAcousticModelCreatingStepFactory _electroAcousticModelCreatingStepFactory;

        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="postProcessingStepFactory">A factory that is responsible for creating the post processing step for Fine tuning of Cornerstone</param>
        /// <exception cref="ArgumentNullException">postProcessingStepFactory</exception>
        public ProductUpdateService(IDeviceBackupServiceFactory deviceBackupServiceFactory, IFittingPostProcessingStepFactory postProcessingStepFactory, IElectroAcousticModelCreatingStepFactory electroAcousticModelCreatingStepFactory)
        {
            _postProcessingStepFactory = postProcessingStepFactory.ThrowIfNull(nameof(postProcessingStepFactory));
            _deviceBackupServiceFactory = deviceBackupServiceFactory.ThrowIfNull(nameof(deviceBackupServiceFactory));
            _electroAcousticModelCreatingStepFactory = electroAcousticModelCreatingStepFactory.ThrowIfNull(nameof(electroAcousticModelCreatingStepFactory));
        }

        /// <summary>
        /// Gets the available product update paths.
        /// </summary>
        /// <returns>A list of product update paths.</returns>
        public async Task<IReadOnlyList<IProductUpdatePath>> GetAvailableProductUpdatePathsAsync()
        {
            // This check comes first so that a device left broken by an earlier update skips the
            // version and configuration reads below.
            if (await IsFailedFirmwareUpdateAsync().ConfigureAwait(false))
            {
                var deviceBackup = await _deviceBackupServiceFactory.CreateFromHearingAidControllerDataAsync(_hearingAidControllerData).ConfigureAwait(false);

                // Only recovery is supported if detected failed firmware update.
                return new[] {deviceBackup.GetRecoveryPath()};
            }

            var sourceFirmwareVersion = await _hearingAidControllerData.FirmwareControl.GetComponent<IFirmwareVersionCommand>().GetFirmwareVersionAsync(false).ConfigureAwait(false);
            var sourceHearingAidConfigurationKey = await _hearingAidControllerData.FirmwareControl.GetComponent<CalteVo.FirmwareServices.HearingAidConfiguration.IHearingAidConfigurationAccess>().ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            // Maps the configuration key read from the device to its marketed configuration.
            var sourceMarketVersion = TeldeLia.DataAccess.MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(sourceHearingAidConfigurationKey, _hearingAidControllerData.DataAccess, _applicationCache);

            return new MarketedFirmwareVersion(sourceFirmwareVersion, sourceMarketVersion).GetAvailableUpdatePaths(_hearingAidControllerData.DataAccess, _applicationCache);
        }

        /// <summary>
        /// Gets the progress steps.
        /// </summary>
        /// <param name="updatePath">The update path.</param>
        /// <returns>Returns the progress steps for a specific update path.</returns>
        public IReadOnlyList<FirmwareUpdateProgress> GetProgressSteps(IProductUpdatePath updatePath)
        {
            // Configuration-only paths have no firmware progress. Returning early also keeps an
            // updater from being created and cached for them.
            if (!updatePath.Type.HasFlag(UpdateTypes.FirmwareUpdate))
            {
                return new FirmwareUpdateProgress[0];
            }

            return GetFirmwareUpdater(updatePath).ProgressSteps;
        }

        /// <summary>
        /// Asynchronous method used to update the connected hearing aid.
        /// </summary>
        /// <param name="programmerConnection">The programmer connection.</param>
        /// <param name="programmableDevice">The programmable device.</param>
        /// <param name="deviceConnection">The device connection.</param>
        /// <param name="updatePath">The update path.</param>
        /// <param name="fittingSessionType">The fitting session type</param>
        /// <param name="injectedFirmwareUpdatePostProcessingFunc">An optional injected post processing code which will only be run if the update is firmware</param>
        /// <returns>True if the device connection is disposed as part of the update. This is an unfortunate consequence
        /// of the way <see cref="IFirmwareUpdater"/> works.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the firmware update steps are missing a required proxy step.</exception>
        public async Task<bool> UpdateAsync(
            IProgrammerConnection programmerConnection, 
            IProgrammableDevice programmableDevice, 
            IDeviceConnection deviceConnection, 
            IProductUpdatePath updatePath,
            FittingSessionType fittingSessionType,
            Func<IFirmwareUpdatePostProcessingState, Task> injectedFirmwareUpdatePostProcessingFunc = null)
        {
            var deviceConnectionDisposed = false;
            var firmwareControl = _hearingAidControllerData.FirmwareControl;

            // Both branches test the same flag, so exactly one of them runs for any path.
            if (!updatePath.Type.HasFlag(UpdateTypes.FirmwareUpdate))
            {
                await WriteTargetConfigurationToDeviceAsync(firmwareControl, updatePath.TargetMarketedVersion.MarketedHearingAidConfiguration).ConfigureAwait(false);
            }

            if (updatePath.Type.HasFlag(UpdateTypes.FirmwareUpdate))
            {
                // The firmware updater disposes the device connection, so a true result tells the
                // caller not to reuse it.
                deviceConnectionDisposed = true;
                await RunFirmwareUpdateAsync(programmerConnection, programmableDevice, deviceConnection, updatePath, fittingSessionType, injectedFirmwareUpdatePostProcessingFunc).ConfigureAwait(false);
            }

            return deviceConnectionDisposed;
        }

        /// <summary>
        /// The progress changed event for product updates.
        /// </summary>
        public event EventHandler<FirmwareUpdateProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Asynchronous method used to determine if there is a failed firmware update on the connected device.
        /// </summary>
        /// <returns>A Task with a value that is set to <see langword="true" /> if the connected device has a failed firmware update, otherwise <see langword="false" />.</returns>
        public Task<bool> IsFailedFirmwareUpdateAsync()
        {
            return _firmwareUpdateDetector.IsFailedFirmwareUpdateAsync();
        }

        /// <summary>
        /// Asynchronous method used to update the hearing aid's firmware.
        /// </summary>
        /// <param name="programmerConnection">The programmer connection.</param>
        /// <param name="programmableDevice">The programmable device.</param>
        /// <param name="deviceConnection">The device connection.</param>
        /// <param name="updatePath">The update path.</param>
        /// <param name="fittingSessiontType">The fitting session type</param>
        /// <param name="injectedPostProcessingCode">An optional injected post processing code which will only be run if the update is firmware</param>
        /// <exception cref="InvalidOperationException">Thrown if the firmware update steps are missing a required proxy step.</exception>
        /// <exception cref="InvalidDataException">Thrown if the update path is missing from the post processor data.</exception>
        private async Task RunFirmwareUpdateAsync(
            IProgrammerConnection programmerConnection, 
            IProgrammableDevice programmableDevice, 
            IDeviceConnection deviceConnection, 
            IProductUpdatePath updatePath, 
            FittingSessionType fittingSessiontType,
            Func<IFirmwareUpdatePostProcessingState, Task> injectedPostProcessingCode = null)
        {
            var sourceVersion = updatePath.SourceMarketedVersion.Version;
            var targetVersion = updatePath.TargetMarketedVersion.Version;

            var firmwareUpdater = GetFirmwareUpdater(updatePath);
            // The updater comes from a cache shared across calls for the same path. This value is
            // overwritten on every update.
            firmwareUpdater.FittingSessionType = fittingSessiontType;

            // Without this proxy step the electro-acoustic model step could not be swapped in, so
            // the update is refused.
            var proxyModelCreatingStep = firmwareUpdater.GetUpdateStep<IProxyFirmwareUpdateStep<IElectroAcousticModelCreatingStep>>();
            if (proxyModelCreatingStep == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"An instance of type '{nameof(IProxyFirmwareUpdateStep<IElectroAcousticModelCreatingStep>)}' is missing from the FCP firmware update steps."));
            }

            var customModelCreatingStep = await _electroAcousticModelCreatingStepFactory.GetModelCreatingStepAsync().ConfigureAwait(false);
            proxyModelCreatingStep.ReplaceActiveStep(customModelCreatingStep);

            // When no code is injected, the injected post-processing proxy step is left untouched.
            if (injectedPostProcessingCode != null)
            {
                var proxyInjectedPostProcessingStep = firmwareUpdater.GetUpdateStep<IProxyFirmwareUpdateStep<IInjectedPostProcessingStep>>();
                if (proxyInjectedPostProcessingStep == null)
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"An instance of type '{nameof(IProxyFirmwareUpdateStep<IInjectedPostProcessingStep>)}' is missing from the FCP firmware update steps."));
                }

                // Built around the same model-creating step placed into the proxy above, so both
                // use one instance.
                var injectedPostProcessingStep = new InjectedPostProcessingStep(customModelCreatingStep, injectedPostProcessingCode);
                proxyInjectedPostProcessingStep.ReplaceActiveStep(injectedPostProcessingStep);
            }

            // Only platform updates get the fine-tuning post-processing step.
            if (updatePath.Type.HasFlag(UpdateTypes.PlatformUpdate))
            {
                var postStep = _postProcessingStepFactory.CreatePostProcessingStep(firmwareUpdater, sourceVersion, _hearingAidControllerData.VirtualHearingAidFactory, updatePath.TargetMarketedVersion.MarketedHearingAidConfiguration);
                // A false result is reported as the source-to-target path missing from the post
                // processor data.
                if (!firmwareUpdater.ReplaceStep(postStep))
                {
                    throw new InvalidDataException(FormattableString.Invariant($"The firmware update path '{sourceVersion}' -> '{targetVersion}' is missing from the post processor data."));
                }
            }

            try
            {
                // Subscribing inside the try and removing in the finally keeps the cached updater
                // from forwarding events to this service after the update ends or fails.
                firmwareUpdater.ProgressChanged += OnFirmwareUpdateProgressChanged;
                // This call disposes deviceConnection.
                await firmwareUpdater.UpdateFirmwareAndDisposeDeviceConnectionAsync(programmerConnection, programmableDevice, deviceConnection, _sourceParameterRegistry?.RegisteredParameters).ConfigureAwait(false);
            }
            finally
            {
                firmwareUpdater.ProgressChanged -= OnFirmwareUpdateProgressChanged;
            }
        }

        private void OnFirmwareUpdateProgressChanged(object sender, FirmwareUpdateProgressEventArgs e)
        {
            // Re-raised with this service as sender, so listeners never see the updater.
            ProgressChanged?.Invoke(this, e);
        }

        private IFirmwareUpdater GetFirmwareUpdater(IProductUpdatePath updatePath)
        {
            const string cacheName = "ProductUpdaterCache";
            // Keyed by update path. GetProgressSteps and UpdateAsync for the same path get the
            // same updater, so step replacements apply to the instance that runs.
            var cache = _applicationCache.GetCache<IProductUpdatePath, IFirmwareUpdater>(cacheName, 2);

            // The cache takes a synchronous factory, so the detector call is awaited
            // synchronously. It runs only when the path has no cached updater.
            return cache.AddOrGetExisting(updatePath, () => GetFirmwareUpdaterAsync().AwaitSynchronously());

            Task<IFirmwareUpdater> GetFirmwareUpdaterAsync() => _firmwareUpdateDetector.GetFirmwareUpdaterAsync(updatePath);
        }

        private static Task WriteTargetConfigurationToDeviceAsync(IFirmwareControl firmwareControl, TeldeLia.Definition.ProductStructures.IMarketedHearingAidConfiguration targetConfiguration)
        {
            // Serializes the target configuration into digital parameter values for the device.
            var parameterSerializer = firmwareControl.GetComponent<Common.Serialization.Parameters.ParameterSerializerFactory>().ParameterSerializerFor<TeldeLia.Definition.ProductStructures.IMarketedHearingAidConfiguration>();
            var serializedConfiguration = parameterSerializer.GetParameterValues(targetConfiguration);
            var valuesToWrite = new Common.ComponentFramework.Data.DigitalInstrumentValues(serializedConfiguration);

            var digitalParameters = firmwareControl.GetComponent<FCP.Parameters.Interfaces.IDigitalParameterAccess>();
            // ForceWrite asks for the values to be written regardless of the mirrored state.
            digitalParameters.WriteValues(valuesToWrite, FCP.Parameters.Interfaces.MirroredParameterOption.ForceWrite);
            // The returned task completes when the queued writes are committed.
            return digitalParameters.CommitWritesAsync();
        }
    }
}

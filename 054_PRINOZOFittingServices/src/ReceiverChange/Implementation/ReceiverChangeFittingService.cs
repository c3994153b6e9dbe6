/*
 * Changes a hearing aid's receiver matrix. ChangeReceiverAsync flags the change as in progress,
 * optionally clones the aid as it was, builds a receiver-change configuration, and then, inside a
 * configuration transaction, updates electro-acoustic model data, notifies matrix-change
 * listeners, copies settings back from the clone through swap fit and writes identity parameters
 * to the device. Progress is raised at 1, 25 and 30, then from 30 to 99 during swap fit, and
 * finally at 100. For a binaural change, both sides share a sync key: the side that runs first
 * asks the other side to clone its own aid, and the second side uses that stored clone instead of
 * cloning again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.EAModel.Inputs.Implementation;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.Fitting.Services.ReceiverChange.Implementation
{
    public class ReceiverChangeFittingService : IReceiverChangeFittingService, IReceiverChangeSideSynchronizer
    {
        /// <summary>
        /// Each listener gets AfterMatrixChanged once per change, after the model receiver data has
        /// been updated.
        /// </summary>
        [NeedsDependency]
        private readonly IReadOnlyList<IMatrixChangeListener> _componentsAffectedByMatrixChanges;

        [NeedsDependency]
        private readonly SwapFit.ISwapFitService _swapFitService;

        [NeedsDependency]
        private readonly ISerializationTransactionFactory _serializationTransactionFactory;

        [NeedsDependency]
        private readonly IModelingResponseService _modelingResponseService;

        /// <summary>
        /// Optional, so it may be null; the event-suppression using block below uses ?. on it.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly ITargetGenerationService _targetGenerationService;

        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;

        [NeedsDependency]
        private readonly HearingAid.IHearingAidController _hearingAidController;

        [NeedsDependency]
        private readonly VirtualFitting.ComponentFramework.Data.IPatientData _patientData;

        [NeedsDependency]
        private readonly VirtualFitting.ComponentFramework.Data.ITargetPreferences _targetPreferences;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        [NeedsDependency(Required = false)]
        private readonly VirtualFitting.HearingAid.VirtualHearingAidCreationData _virtualHearingAidCreationData;

        /// <summary>
        /// Optional; the clear call is skipped when it is null.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly FeedbackCancellation.IFeedbackCancellationInitializationService _feedbackCancellationInitializationService;

        /// <summary>
        /// The other ear's synchronizer. It reads this side's BinauralSynchronizationKey and stores
        /// a clone here through SaveVirtualHearingAidState. It may be null, and every use checks
        /// for that.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IReceiverChangeSideSynchronizer _otherSideReceiverChangeSideSynchronizer;

        /// <summary>
        /// The aid being changed. It is also cast to IVirtualHearingAid for cloning and for reading
        /// configuration and firmware platform.
        /// </summary>
        private readonly ITransactionalMatrixChangeListener _virtualHearingAid;

        /// <summary>
        /// Pairs a clone with the sync key of the binaural change it was made for, so that a clone
        /// stored for another change is never reused.
        /// </summary>
        private class ClonedVhaWithSyncKey
        {
            public ClonedVhaWithSyncKey(Guid binauralSynchronizationKey, IVirtualHearingAid clonedVirtualHearingAid)
            {
                BinauralSynchronizationKey = binauralSynchronizationKey;
                ClonedVirtualHearingAid = clonedVirtualHearingAid;
            }

            public Guid BinauralSynchronizationKey { get; }

            public IVirtualHearingAid ClonedVirtualHearingAid { get; }
        }

        /// <summary>
        /// Set by the other side through SaveVirtualHearingAidState, and reset to null after every
        /// GetClonedVirtualHearingAid call.
        /// </summary>
        private ClonedVhaWithSyncKey _clonedVhaWithSyncKey;

        /// <summary>
        /// Only the aid is passed in; the fields marked with dependency attributes are not assigned
        /// here.
        /// </summary>
        public ReceiverChangeFittingService(ITransactionalMatrixChangeListener virtualHearingAid)
        {
            _virtualHearingAid = virtualHearingAid;
        }

        public async Task<ComponentStateAfterReceiverChange> ChangeReceiverAsync(
            Matrix destinationMatrix,
            IFirmwareControl firmwareControl,
            AcousticOptionChoices acousticOptionChoices = null,
            bool skipSwapFitStep = false,
            IVirtualHearingAidFactory virtualHearingAidFactory = null,
            Guid? binauralSyncKey = null,
            bool suppressMirrorChangesForSwapFitStep = false)
        {
            try
            {
                // Stored first, because the first-side and second-side checks in
                // GetClonedVirtualHearingAid compare this key with the other side's key. A null
                // key makes both checks false.
                BinauralSynchronizationKey = binauralSyncKey;
                var side = _fittingConfigurationFeature.Side.Position.AsEnum();
                // False when no choices are given; true only for the StockWithMic receiver type.
                var destinationHasInwardFacingMic = acousticOptionChoices?.RicReceiverType == VirtualFitting.ComponentFramework.Data.RicReceiverType.StockWithMic;
                RaiseProgressChanged(1, side);

                var sourceVirtualHearingAid = _virtualHearingAid as IVirtualHearingAid;
                // Null when there is no firmware control. Device writes and commits are then
                // skipped, and the change touches only the virtual aid.
                var digitalParameterAccess = firmwareControl?.GetComponent<IDigitalParameterAccess>();

                IVirtualHearingAid clonedVirtualHearingAid = null;
                await SetReceiverChangeInProgressParametersAsync(sourceVirtualHearingAid, digitalParameterAccess)
                    .ConfigureAwait(false);

                if (!skipSwapFitStep)
                {
                    // The clone is taken before the configuration transaction below begins, so it
                    // holds the settings from before the receiver change that swap fit copies
                    // back.
                    clonedVirtualHearingAid = GetClonedVirtualHearingAid(sourceVirtualHearingAid, virtualHearingAidFactory);
                    RaiseProgressChanged(25, side);
                }

                var instrumentConfigurationProvider =
                    _virtualHearingAidCreationData.RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>();

                var newHearingAidConfiguration = HearingAidConfigurationUtilities.CreateReceiverChangeSupportedConfiguration(
                    sourceVirtualHearingAid.HearingAidConfiguration,
                    instrumentConfigurationProvider,
                    destinationMatrix,
                    destinationHasInwardFacingMic);

                // This is the method's result: Unchanged when the old and new circuit
                // configuration names match, Changed otherwise.
                var hacCompatibility = sourceVirtualHearingAid.HearingAidConfiguration.CircuitConfiguration.Name ==
                                       newHearingAidConfiguration.CircuitConfiguration.Name
                    ? ComponentStateAfterReceiverChange.Unchanged
                    : ComponentStateAfterReceiverChange.Changed;

                // Prefers the Piccolo virtual mute command and falls back to a component lookup;
                // it can end up null, and then both mute helpers do nothing.
                var mutedToggleStatus =
                    firmwareControl?.Piccolo?.VirtualCommands?.Mute
                    ?? firmwareControl?.GetComponent<IMutedStatusToggle>();
                // The current state is remembered so that it can be restored after the change,
                // rather than the device simply being unmuted.
                var isMutedStatus = await GetIsMutedStateAsync(mutedToggleStatus).ConfigureAwait(false);

                if (!skipSwapFitStep)
                {
                    // Captures state before any listener or configuration update alters it.
                    _swapFitService.CaptureInitialState();
                }

                // Nested transactions close in reverse order: the event suppressors end after swap
                // fit, the serialization transaction ends after the identity writes and feedback
                // clear, and the configuration transaction ends after the first commit.
                using (_virtualHearingAid.BeginHearingAidConfigurationUpdateTransaction(newHearingAidConfiguration))
                {
                    using (_serializationTransactionFactory.BeginSerializationTransaction())
                    {
                        // A null resource in a using statement is allowed in C# and is simply not
                        // disposed, so a missing target generation service skips suppression.
                        using (_targetGenerationService?.TargetChangedEventSuppressor.BeginTransaction())
                        using (_modelingResponseService.ModelChangedEventSuppressor.BeginTransaction())
                        {
                            SetReceiverDataInElectroAcousticModel(newHearingAidConfiguration);
                            UpdateMaximumDigitalGain(sourceVirtualHearingAid, digitalParameterAccess, newHearingAidConfiguration);

                            // The receiver type passed is null when no acoustic option choices
                            // were given.
                            foreach (var componentAffectedByMatrixChanges in _componentsAffectedByMatrixChanges)
                            {
                                componentAffectedByMatrixChanges.AfterMatrixChanged(
                                    newHearingAidConfiguration,
                                    acousticOptionChoices?.RicReceiverType);
                            }

                            // The device stays muted through swap fit and parameter writes until
                            // the saved state is restored below.
                            await SetMutedStatusAsync(mutedToggleStatus, true).ConfigureAwait(false);
                            RaiseProgressChanged(30, side);

                            if (!skipSwapFitStep)
                            {
                                await ApplySwapFitAsync(
                                    suppressMirrorChangesForSwapFitStep,
                                    clonedVirtualHearingAid,
                                    firmwareControl,
                                    destinationMatrix,
                                    acousticOptionChoices,
                                    binauralSyncKey).ConfigureAwait(false);
                            }
                        }

                        // Runs after the event suppressors have ended but is still inside the
                        // serialization transaction.
                        UpdateNewReceiverIdentityParameters(
                            sourceVirtualHearingAid,
                            newHearingAidConfiguration,
                            instrumentConfigurationProvider,
                            digitalParameterAccess);

                        if (_feedbackCancellationInitializationService != null)
                        {
                            await _feedbackCancellationInitializationService
                                .ClearFeedbackCancellationSettingsAsync()
                                .ConfigureAwait(false);
                        }
                    }

                    // The first commit happens while the configuration transaction is still open;
                    // a second commit with a different first argument follows after it closes.
                    if (digitalParameterAccess != null)
                    {
                        await _hearingAidController.CommitFeatureChangesAsync(true, true).ConfigureAwait(false);
                    }
                }

                await SetMutedStatusAsync(mutedToggleStatus, isMutedStatus).ConfigureAwait(false);
                // The in-progress flag set at the start is cleared only after mute has been
                // restored, and outside any serialization transaction.
                _fittingConfigurationFeature.ReceiverChangeInProgress = false;

                if (digitalParameterAccess != null)
                {
                    await _hearingAidController.CommitFeatureChangesAsync(false, true).ConfigureAwait(false);
                }

                RaiseProgressChanged(100, side);

                return hacCompatibility;
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the original exception with its stack trace after
                // logging it.
                Logger.Common().BindCategory().Error("Error during ReceiverChange: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Loads receiver data for the new configuration ID from the repository and writes it into
        /// the model's receiver-data component. The cast to IMutableModelInputReceiverData throws
        /// if that component is not mutable.
        /// </summary>
        private void SetReceiverDataInElectroAcousticModel(IHearingAidConfiguration newHearingAidConfiguration)
        {
            var modelInputReceiverData = _electroAcousticModel.GetComponent<IModelInputReceiverData>();
            var modelInputReceiverDataProvided =
                DefaultModelInputFactory.GetModelInputReceiverData(
                    _virtualHearingAidCreationData.RepositoryContainer,
                    newHearingAidConfiguration.HearingAidConfigurationId);

            ((IMutableModelInputReceiverData)modelInputReceiverData).SetAllReceiverData(
                modelInputReceiverDataProvided.HearClear2Response,
                modelInputReceiverDataProvided.SystemSaturation,
                modelInputReceiverDataProvided.ReceiverSensitivity);

            // The OCL-plus saturation is copied only when both the loaded data and the model
            // component are OCL-plus types; otherwise it is silently skipped.
            if (modelInputReceiverDataProvided is IModelInputOclPlusSystemSaturation systemSaturationOclPlus)
            {
                if (modelInputReceiverData is ModelInputOclPlusReceiverData
                    oclPlusReceiverData)
                {
                    oclPlusReceiverData.SystemSaturationOclPlus = systemSaturationOclPlus.SystemSaturationOclPlus;
                }
            }
        }

        /// <summary>
        /// Piccolo platforms write only the new configuration ID. Other platforms write the matrix
        /// gain, the peak output and the engineering instrument ID looked up from the configuration
        /// ID. Writes are skipped when there is no device access.
        /// </summary>
        private static void UpdateNewReceiverIdentityParameters(
            IVirtualHearingAid sourceVirtualHearingAid,
            IHearingAidConfiguration newHearingAidConfiguration,
            IInstrumentConfigurationProvider instrumentConfigurationProvider,
            IDigitalParameterAccess digitalParameterAccess)
        {
            if (sourceVirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                var instrumentValues = new DigitalInstrumentValues
                {
                    { Mda.HearingAidConfigurationId, newHearingAidConfiguration.HearingAidConfigurationId }
                };
                digitalParameterAccess?.WriteValues(
                    instrumentValues,
                    MirroredParameterOption.DoNotMirror,
                    true);
            }
            else
            {
                var hac = newHearingAidConfiguration.HearingAidConfigurationId;
                var engInstId = instrumentConfigurationProvider.GetEngineeringInstrumentId(hac);
                // The lookup and this throw happen even without device access, and before anything
                // is written.
                if (engInstId == null)
                {
                    throw new InvalidDataException("Cannot find EngineeringInstrumentID for HearingAidConfigurationId: " +
                                                   hac);
                }
                var instrumentValues = new DigitalInstrumentValues
                {
                    { "MDA_MatrixGain", newHearingAidConfiguration.Matrix.Gain },
                    { "MDA_MatrixPeakOutput", newHearingAidConfiguration.Matrix.Output },
                    { "MDA_EngineeringInstrumentId", engInstId.Value }
                };
                digitalParameterAccess?.WriteValues(
                    instrumentValues,
                    MirroredParameterOption.DoNotMirror,
                    true);
            }
        }

        /// <summary>
        /// Copies settings from the pre-change clone onto the current aid and forwards swap-fit
        /// progress through the handler while the copy runs.
        /// </summary>
        private async Task ApplySwapFitAsync(
            bool suppressMirrorChangesForSwapFitStep,
            IVirtualHearingAid clonedVirtualHearingAid,
            IFirmwareControl firmwareControl,
            Matrix destinationMatrix,
            AcousticOptionChoices acousticOptionChoices,
            Guid? binauralSyncKey)
        {
            _swapFitService.ProgressChanged += SwapFitServiceOnProgressChanged;
            // A suppression transaction is opened only when the flag is set and the controller
            // provides a suppressor; otherwise it is null and the Dispose call does nothing.
            var suppressMirrorChangesTransaction = suppressMirrorChangesForSwapFitStep
                ? _hearingAidController.GetComponent<IMirrorChangesSuppressor>()?.BeginSuppressMirrorChangesTransaction()
                : null;

            try
            {
                await _swapFitService.CopySettingsFromAsync(
                    clonedVirtualHearingAid,
                    firmwareControl,
                    destinationMatrix,
                    acousticOptionChoices,
                    true,
                    binauralSyncKey).ConfigureAwait(false);
            }
            finally
            {
                // ReSharper disable once MethodHasAsyncOverload
                suppressMirrorChangesTransaction?.Dispose();
            }

            _swapFitService.ProgressChanged -= SwapFitServiceOnProgressChanged;
        }

        /// <summary>
        /// Applies only to Piccolo platforms. It looks up the maximum digital gain for the new
        /// configuration and firmware version and writes it under the identifier that the Piccolo
        /// provider gives for that version. Other platforms are left unchanged.
        /// </summary>
        private void UpdateMaximumDigitalGain(
            IVirtualHearingAid sourceVirtualHearingAid,
            IDigitalParameterAccess digitalParameterAccess,
            IHearingAidConfiguration newHearingAidConfiguration)
        {
            if (sourceVirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                var maximumDigitalGainParameterValue = _virtualHearingAidCreationData.RepositoryContainer
                    .GetRepository<IMatrixDefiningParameterValuesProvider>()
                    .GetMaximumDigitalGainParameterValue(newHearingAidConfiguration, sourceVirtualHearingAid.FirmwareConfigurationVersion);

                var matrixDefiningParameterIdentifierProvider =
                    new PiccoloMatrixDefiningParameterIdentifierProvider(sourceVirtualHearingAid.FirmwareConfigurationVersion);

                var instrumentValues = new DigitalInstrumentValues
                {
                    { matrixDefiningParameterIdentifierProvider.MaximumDigitalGainParameterIdentifier, maximumDigitalGainParameterValue },
                };

                digitalParameterAccess?.WriteValues(
                    instrumentValues,
                    MirroredParameterOption.DoNotMirror,
                    true);
            }
        }

        /// <summary>
        /// Returns false when there is no mute toggle, so the later restore leaves such a device
        /// alone.
        /// </summary>
        private static async Task<bool> GetIsMutedStateAsync(IMutedStatusToggle mutedToggleStatus)
        {
            var isMutedStatus = false;
            if (mutedToggleStatus != null)
            {
                isMutedStatus = await mutedToggleStatus.IsMutedAsync().ConfigureAwait(false);
            }

            return isMutedStatus;
        }

        /// <summary>
        /// Does nothing when there is no mute toggle.
        /// </summary>
        private static async Task SetMutedStatusAsync(IMutedStatusToggle mutedToggleStatus, bool status)
        {
            if (mutedToggleStatus != null)
            {
                await mutedToggleStatus.SetMuteStatusAsync(status).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets three feature values in one serialization transaction, then commits them to the
        /// device when device access exists. This runs before cloning and before the configuration
        /// update.
        /// </summary>
        private async Task SetReceiverChangeInProgressParametersAsync(
            IVirtualHearingAid sourceVirtualHearingAid,
            IDigitalParameterAccess digitalParameterAccess)
        {
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            {
                _fittingConfigurationFeature.ReceiverChangeInProgress = true;
                _fittingConfigurationFeature.CheckForFittingFormulaConflict = false;
                // FittingTime comes from the MDA default on Piccolo platforms and from
                // FittingTimeFix on all others.
                _fittingConfigurationFeature.FittingTime = sourceVirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                    ? MdaDefaults.Common.FittingTime
                    : TeldeLia.Parameters.Conversion.ManufacturerDataArea.Fixes.FittingTimeFix.UtcSinceUnixEpoch;
            }

            if (digitalParameterAccess != null)
            {
                await _hearingAidController.CommitFeatureChangesAsync(false, true).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Covers three cases. The second side of a binaural change whose stored key matches reuses
        /// the stored clone. Any other call clones its own aid, and the first side also asks the
        /// other side to store a clone. Example: the left side runs with key K while the right
        /// side's key is still different, so the left side is first. It clones itself and calls the
        /// right side's SaveVirtualHearingAidState(K, factory). Later the right side runs with K,
        /// sees the left side's key equal to K, and uses the clone stored under K.
        /// </summary>
        private IVirtualHearingAid GetClonedVirtualHearingAid(IVirtualHearingAid sourceVirtualHearingAid,
            IVirtualHearingAidFactory virtualHearingAidFactory)
        {
            IVirtualHearingAid clonedVirtualHearingAid;
            // A second side whose stored key is missing or differs falls through to the branch
            // that clones its own aid.
            if (IsSecondSideOfBinauralReceiverChange && _clonedVhaWithSyncKey?.BinauralSynchronizationKey == BinauralSynchronizationKey)
            {
                clonedVirtualHearingAid = _clonedVhaWithSyncKey.ClonedVirtualHearingAid;
            }
            else
            {
                // When no factory is passed, one is built from the creation data; the same factory
                // is then handed to the other side.
                virtualHearingAidFactory ??= new VirtualHearingAidFactory(
                    _virtualHearingAidCreationData.CommonDataPath,
                    _virtualHearingAidCreationData.RepositoryContainer);
                clonedVirtualHearingAid = virtualHearingAidFactory.CreateVirtualHearingAidClone(
                    sourceVirtualHearingAid,
                    _virtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess,
                    _patientData,
                    _targetPreferences,
                    GetType().Name);

                if (IsFirstSideOfBinauralReceiverChange)
                {
                    // The key is non-null here, because IsFirstSideOfBinauralReceiverChange
                    // returns true only when it has a value.
                    _otherSideReceiverChangeSideSynchronizer?.SaveVirtualHearingAidState(BinauralSynchronizationKey!.Value,
                        virtualHearingAidFactory);
                }
            }

            // Cleared on every call, so a stored clone is used at most once.
            _clonedVhaWithSyncKey = null;
            return clonedVirtualHearingAid;
        }

        private void SwapFitServiceOnProgressChanged(object sender, SwapFit.SwapFitProgressEventArgs e)
        {
            // Maps swap-fit progress into the 30 to 99 range. For example, 100 gives 30 + 69 = 99,
            // leaving 100 for the end. Progress 50 gives Math.Round(34.5), which is 34 under
            // banker's rounding, so 64 is raised. The side comes from the swap-fit event.
            RaiseProgressChanged(30 + (int)Math.Round(e.Progress * 0.69), e.Side);
        }

        /// <summary>
        /// Raised synchronously on whatever thread is running the change; after
        /// ConfigureAwait(false) that may not be the caller's thread.
        /// </summary>
        public event EventHandler<ReceiverChangeProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Set at the start of every ChangeReceiverAsync call, including to null for a non-binaural
        /// change, and read by the other side to decide which side runs first.
        /// </summary>
        public Guid? BinauralSynchronizationKey { get; private set; }

        /// <summary>
        /// Called by the other side: it clones this side's current aid with the given factory and
        /// stores the clone under the key for this side's next change.
        /// </summary>
        public void SaveVirtualHearingAidState(Guid binauralSyncKey, IVirtualHearingAidFactory virtualHearingAidFactory)
        {
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
            var clonedVirtualHearingAid = virtualHearingAidFactory.CreateVirtualHearingAidClone(
                _virtualHearingAid as IVirtualHearingAid,
                _virtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess,
                _patientData,
                _targetPreferences,
                GetType().Name);
            _clonedVhaWithSyncKey = new ClonedVhaWithSyncKey(binauralSyncKey, clonedVirtualHearingAid);
        }

        private void RaiseProgressChanged(int percentageCompleted, Side side)
        {
            // Does nothing when there are no subscribers.
            ProgressChanged?.Invoke(this, new ReceiverChangeProgressEventArgs(percentageCompleted, side));
        }

        /// <summary>
        /// True when this change has a key, the other side exists, and the other side's key
        /// differs, meaning the other side has not yet started this change.
        /// </summary>
        private bool IsFirstSideOfBinauralReceiverChange
        {
            get
            {
                if (BinauralSynchronizationKey != null
                    && _otherSideReceiverChangeSideSynchronizer != null)
                {
                    return _otherSideReceiverChangeSideSynchronizer.BinauralSynchronizationKey != BinauralSynchronizationKey;
                }

                return false;
            }
        }

        /// <summary>
        /// True only when the other side already holds the same key; with no other side, the ?.
        /// comparison yields null != key, which is false.
        /// </summary>
        private bool IsSecondSideOfBinauralReceiverChange
        {
            get
            {
                if (BinauralSynchronizationKey != null)
                {
                    return _otherSideReceiverChangeSideSynchronizer?.BinauralSynchronizationKey ==
                           BinauralSynchronizationKey;
                }

                return false;
            }
        }
    }
}

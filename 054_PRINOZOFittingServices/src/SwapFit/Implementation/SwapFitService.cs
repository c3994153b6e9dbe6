/*
 * Copies a fitting from a source virtual hearing aid onto the aid this service belongs to, called
 * the destination here. CopySettingsFromAsync may first run a receiver change. It then opens three
 * suppression and serialization transactions, applies acoustic option choices, clears measured
 * data if those options changed, and builds a source-to-destination preset map. Each mapped preset
 * is then best-fitted or target-matched against targets built from the source aid's modeled
 * response, and finally every feature sub-service copies its settings. CaptureInitialState must
 * run before a call that passes acoustic option choices. The source aid, the binaural key and the
 * option snapshot are shared between calls, including calls made by the other side's service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Fitting.Services.FeedbackCancellation;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.ReceiverChange;
using PRINOZO.Fitting.Services.SelfCheck;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.ComponentFramework.Data;
using Matrix = PRINOZO.TeldeLia.Definition.ProductStructures.Matrix;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.SwapFitMobilePresetChangesSuppression;
using PRINOZO.VirtualFitting.Features.Indicators.Implementation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.BestFit;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using Bandwidth = PRINOZO.VirtualFitting.ComponentFramework.Data.Bandwidth;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Parameters.LogicalModel;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation
{
    public class SwapFitService : ISwapFitService, IFittingService, IMatrixChangeListener, ISwapFitSideSynchronizer
    {
        #region Fields

        /// <summary>
        /// Feature sub-services run in CopySettingsForAllSubServices. Each one must implement
        /// ISwapFitFeatureWithPresetsSubService or ISwapFitFeatureSubService, or
        /// ApplySubServiceRules throws.
        /// </summary>
        [NeedsDependency]
        private readonly IEnumerable<ISwapFitSubService> _featureSubServices;

        [NeedsDependency]
        private readonly IModelingResponseService _modelResponseService;

        [NeedsDependency]
        private readonly ISerializationTransactionFactory _serializationTransactionFactory;

        [NeedsDependency]
        private readonly IBestFitServiceInternal _bestFitService;

        [NeedsDependency]
        private readonly ITargetMatchBestFitSubService _targetMatchBestFitSubService;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        [NeedsDependency]
        private readonly IPatientData _patientData;

        [NeedsDependency(Required = false)]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        [NeedsDependency]
        private readonly IReceiverChangeFittingService _receiverChangeFittingService;

        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;

        [NeedsDependency]
        private readonly ITargetGenerationService _targetGenerationService;

        [NeedsDependency]
        private readonly ISwapFitMobilePresetChangesSuppressor _mobilePresetChangesSuppressor;

        /// <summary>
        /// The service of the opposite ear, bound binaurally. It is null for a monaural fitting,
        /// and the null checks below then skip all cross-side coordination.
        /// </summary>
        [NeedsBinauralDependency(Rebindable = true)]
        private readonly ISwapFitSideSynchronizer _otherSideSwapFitSynchronizer;

        [NeedsDependency(Required = false)]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        /// <summary>
        /// Passed in through the constructor rather than injected. Its own members receive
        /// dependencies; it produces the preset map and copies environments.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IEnvironmentSwapFitService _environmentSwapFitService;

        [NeedsDependency]
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

        [NeedsDependency(Required = false)]
        private readonly IFeedbackCancellationInitializationService _fbcInitializationService;

        [NeedsDependency(Required = false)]
        private readonly ISelfCheckService _selfCheckService;

        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Set at the start of each copy and stamped on every progress event.
        /// </summary>
        private Side _side;
        /// <summary>
        /// Holds the current matrix that a destination matrix is compared against.
        /// AfterMatrixChanged replaces it after a receiver change.
        /// </summary>
        private IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// Set by CopySettingsFromAsync and read and cleared by CopySettingsForAllSubServices. The
        /// other side's service may call that second method, so this value must survive until then.
        /// </summary>
        private IVirtualHearingAid _cachedSourceVirtualHearingAid;
        /// <summary>
        /// Snapshot taken by CaptureInitialState. AcousticOptionsHasChangedAfterChoices compares
        /// the options after choices are applied against it.
        /// </summary>
        private AcousticOptionChoices _initialAcousticOptionValues;

        #endregion

        #region Constructors

        /// <summary>
        /// Only these three arguments are null-checked here. Every field marked with a dependency
        /// attribute is filled in by the component framework.
        /// </summary>
        public SwapFitService(IHearingAidConfiguration hearingAidConfiguration,
                              IEnvironmentSwapFitService environmentSwapFitService,
                              Logger logger)
        {
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _environmentSwapFitService = environmentSwapFitService.ThrowIfNull(nameof(environmentSwapFitService));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
        }

        #endregion

        #region ISwapFitService  And  ISwapFitSideSynchronizer Members

        /// <summary>
        /// Only written when choices are passed and the acoustic options feature exists. It is not
        /// reset at the start of a copy, so a call without choices keeps the value from an earlier
        /// call.
        /// </summary>
        public bool AcousticOptionsHaveChanged { get; private set; }

        /// <summary>
        /// Runs the whole swap fit on this side. With a binauralSyncKey, the sub-service step runs
        /// only when both sides hold the same key. The side that sees the match then runs the
        /// sub-services for both sides, so each side runs them once.
        /// </summary>
        public async Task CopySettingsFromAsync(IVirtualHearingAid sourceVirtualHearingAid, IFirmwareControl firmwareControl, Matrix destinationMatrix, AcousticOptionChoices acousticOptionChoices = null, bool isDuringReceiverChange = false, Guid? binauralSyncKey = null)
        {
            _categorizedLogger.Info("--------------------------------------------------");
            _categorizedLogger.Info($"Copy Settings Starting on {_fittingConfigurationFeature.Side.Position.AsEnum()}");
            _categorizedLogger.Info("--------------------------------------------------");
            // Kept in a field so that CopySettingsForAllSubServices, which the other side may call
            // later without a source argument, can reach it.
            _cachedSourceVirtualHearingAid = sourceVirtualHearingAid;
            // Stored before any awaits. The other side compares against it, and
            // TargetMatchDestinationAid passes it on to the streaming match.
            BinauralSynchronizationKey = binauralSyncKey;

            // During a receiver change, or when no destination matrix is given, the hardware step
            // is skipped entirely.
            if (isDuringReceiverChange == false && destinationMatrix != null)
            {
                var sideReceiver = _acousticOptionsFeature?.RicReceiverType?.Position;
                // Without a receiver choice, the destination keeps the current receiver.
                var destinationSideReceiver = acousticOptionChoices?.RicReceiverType ?? sideReceiver;

                var sourceHasStock = sideReceiver == RicReceiverType.StockWithMic;
                var destinationHasStock = destinationSideReceiver == RicReceiverType.StockWithMic;
                // A receiver change runs when the matrix differs, or when the StockWithMic
                // receiver is gained or lost. For example, an equal matrix with the current
                // receiver StockWithMic and a chosen other receiver still counts as changed.
                var matrixChanged = !destinationMatrix.Equals(_hearingAidConfiguration.Matrix) || sourceHasStock != destinationHasStock;
                if (matrixChanged)
                {
                    // skipSwapFitStep keeps the receiver change from starting its own swap fit,
                    // since this method continues with the copy below.
                    await _receiverChangeFittingService.ChangeReceiverAsync(destinationMatrix,
                                                                            firmwareControl,
                                                                            acousticOptionChoices,
                                                                            skipSwapFitStep: true)
                                                       .ConfigureAwait(false);
                }
                else
                {
                    // Set this to false here since it would normally be set in the receiver change
                    // service call.  The receiver change service hasn't been called for swap fit since
                    // the hearing aid hardware configuration isn't changing.
                    _fittingConfigurationFeature.ReceiverChangeInProgress = false;
                }
            }

            // All copy steps run inside these three transactions. They are disposed in reverse
            // order when the block ends, including when a step throws.
            using (var serializationTransaction = _serializationTransactionFactory.BeginSerializationTransaction())
            using (var modelChangedEventSuppressor = _modelResponseService.ModelChangedEventSuppressor.BeginTransaction())
            using (var swapFitMobilePresetChangesSuppressor = _mobilePresetChangesSuppressor.BeginSuppressSwapFitMobilePresetChangesTransaction())
            {
                // Read before the first progress event so that every event reports the right side.
                _side = _fittingConfigurationFeature.Side.Position.AsEnum();
                OnProgressChanged(0);

                // Must run before the clearing step, because that step reads the
                // AcousticOptionsHaveChanged flag set here.
                ApplyAcousticOptionChoicesDestinationAid(acousticOptionChoices);

                await ClearDataAffectedByAcousticOptionsIfNeededAsync().ConfigureAwait(false);

                // Runs before the preset map is built, outside the sub-service list, and only if
                // the measured real-ear data feature is present.
                if (_measuredRealEarDataFeature != null)
                {
                    new MeasuredRealEarDataSwapFitSubService(_measuredRealEarDataFeature, _acousticOptionsFeature).CopySettingsFrom(sourceVirtualHearingAid, isDuringReceiverChange);
                }

                OnProgressChanged(10);
                // The same map drives every later step, including CopySettingsForAllSubServices on
                // both sides.
                var presetMap = _environmentSwapFitService.GeneratePresetMapping(sourceVirtualHearingAid, isDuringReceiverChange);
                _environmentSwapFitService.SwapFitForNonMusic(sourceVirtualHearingAid, presetMap);

                // A receiver change target-matches the destination presets. A normal swap fit
                // best-fits them instead.
                if (isDuringReceiverChange)
                {
                    TargetMatchDestinationAid(sourceVirtualHearingAid, presetMap);
                }
                else
                {
                    // With no binaural key but a paired side, mirror changes are suppressed so the
                    // best fit on this side is not copied to the other ear. If the suppressor is
                    // null, the using statement gets null and nothing is suppressed.
                    if ((binauralSyncKey == null) && (_otherSideSwapFitSynchronizer != null))
                    {
                        _categorizedLogger.Debug($"Swap fit Binaural sync Best fitting {_fittingConfigurationFeature.Side.Position.AsEnum()}");
                        using (_mirrorChangesSuppressor?.BeginSuppressMirrorChangesTransaction())
                        {
                            BestFitDestinationAid(sourceVirtualHearingAid, presetMap);
                        }
                    }
                    else
                    {
                        _categorizedLogger.Debug($"Swap fit Best fitting {_fittingConfigurationFeature.Side.Position.AsEnum()}");
                        BestFitDestinationAid(sourceVirtualHearingAid, presetMap);
                    }
                }

                // Music environments are copied only after the non-music presets have been fitted.
                _environmentSwapFitService.SwapFitForMusic(sourceVirtualHearingAid, presetMap);

                OnProgressChanged(70);
                // The step runs when there is no key, no paired side, or both sides hold the same
                // key. A side whose key differs from its partner's skips it and leaves it to the
                // partner.
                if ( (BinauralSynchronizationKey == null) ||
                     (_otherSideSwapFitSynchronizer == null) ||
                     (BinauralSynchronizationKey == _otherSideSwapFitSynchronizer.BinauralSynchronizationKey))
                {
                    // Either side's option change is passed on, so accessory sub-services on both
                    // ears see the same flag.
                    bool eitherSideAcousticOptionsHaveChanged = AcousticOptionsHaveChanged || (_otherSideSwapFitSynchronizer?.AcousticOptionsHaveChanged ?? false);

                    // Copy settings for the other side and wait because we are doing binaural sync for best fit
                    if ( (BinauralSynchronizationKey != null) && (_otherSideSwapFitSynchronizer != null) && (BinauralSynchronizationKey == _otherSideSwapFitSynchronizer.BinauralSynchronizationKey))
                    {
                        // The partner runs its sub-services first, with its own cached source aid.
                        // This side then runs its own.
                        _otherSideSwapFitSynchronizer.CopySettingsForAllSubServices(isDuringReceiverChange, eitherSideAcousticOptionsHaveChanged, presetMap);
                    }
                    CopySettingsForAllSubServices(isDuringReceiverChange, eitherSideAcousticOptionsHaveChanged, presetMap);
                }

                _categorizedLogger.Info("--------------------------------------------------");
                _categorizedLogger.Info($"Copy Settings Complete on {_fittingConfigurationFeature.Side.Position.AsEnum()}");
                _categorizedLogger.Info("--------------------------------------------------");
             }
        }

        public Guid? BinauralSynchronizationKey { get; private set; }

        /// <summary>
        /// Reports progress from 90 to 100. It applies every sub-service, then target-matches the
        /// presets and the streaming target, then drops the cached source aid.
        /// </summary>
        public void CopySettingsForAllSubServices(bool isDuringReceiverChange, bool eitherSideAcousticOptionsHaveChanged, IReadOnlyList<PresetMapping> presetMap)
        {
            OnProgressChanged(90);

            // The progress lambda uses integer division. With 4 sub-services and 2 done, it
            // reports 90 + 2*10/4 = 95.
            _featureSubServices.ProcessSortableTypes(subService => ApplySubServiceRules(subService, _cachedSourceVirtualHearingAid, isDuringReceiverChange, eitherSideAcousticOptionsHaveChanged, presetMap), (processed, total) => OnProgressChanged(90 + (processed * 10 / total)));

            TargetMatchDestinationAid(_cachedSourceVirtualHearingAid, presetMap);
            _cachedSourceVirtualHearingAid = null;
        }

        private void ApplySubServiceRules(ISwapFitSubService subService, IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange, bool eitherSideAcousticOptionsHaveChanged, IReadOnlyList<PresetMapping> presetMap)
        {
            // The preset-aware interface is checked first, so a sub-service implementing both
            // interfaces gets the preset map.
            if (subService is ISwapFitFeatureWithPresetsSubService featurePresetService)
            {
                featurePresetService.CopySettingsFrom(sourceVirtualHearingAid, presetMap, isDuringReceiverChange);
            }
            else if (subService is ISwapFitFeatureSubService featureService)
            {
                // The two accessory sub-services need the binaural option flag before copying.
                // Other plain feature sub-services get only the source aid and the receiver-change
                // flag.
                if (subService is AccessoriesSwapFitSubService accessoriesSwapFitService)
                {
                    accessoriesSwapFitService.EitherSideAcousticOptionsHaveChanged = eitherSideAcousticOptionsHaveChanged;
                }
                else if (subService is AccessoriesLEAudioSwapFitSubService accessoriesLEAudioSwapFitService)
                {
                    accessoriesLEAudioSwapFitService.EitherSideAcousticOptionsHaveChanged = eitherSideAcousticOptionsHaveChanged;
                }

                featureService.CopySettingsFrom(sourceVirtualHearingAid, isDuringReceiverChange);
            }
            else
            {
                // Any other sub-service type ends the copy with an exception inside the
                // transactions.
                throw new InvalidOperationException("ISwapFitSubService: " + subService.GetType().FullName + " does not implement an interface with a copy method.");
            }
        }

        public event EventHandler<SwapFitProgressEventArgs> ProgressChanged;

        private void OnProgressChanged(int progress)
        {
            ProgressChanged?.Invoke(this, new SwapFitProgressEventArgs(progress, _side));
        }

        /// <summary>
        /// Before fitting, sets the destination preset mapped from the source's star-normal preset
        /// to the Normal environment. First throws if the map has no entry for that source index.
        /// </summary>
        private void BestFitDestinationAid(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap)
        {
            var sourceEnvironmentsFeature = sourceVirtualHearingAid.GetComponent<IEnvironmentsFeature>();

            int sourceStarNormalIndex = sourceEnvironmentsFeature.GetStarNormalPresetIndex();
            int destinationStarNormalIndex = presetMap.First(x => x.SourceIndex == sourceStarNormalIndex).DestinationIndex;
            _environmentsFeature.FeaturePresets[destinationStarNormalIndex].Environment.Position = EnvironmentName.Normal;

            foreach (PresetMapping presetMapEntry in presetMap)
            {
                // A pair is fitted only if all of these hold: the destination index is a supported
                // fitting preset, the source aid has the source index, and neither preset's
                // environment is Disabled.
                if (IsPresetSupportedForSwapFitting(presetMapEntry.DestinationIndex) && sourceEnvironmentsFeature.FeaturePresets.PresetIndexes.Contains(presetMapEntry.SourceIndex) &&
                    sourceEnvironmentsFeature.FeaturePresets[presetMapEntry.SourceIndex].Environment.Position != EnvironmentName.Disabled && _environmentsFeature.FeaturePresets[presetMapEntry.DestinationIndex].Environment.Position != EnvironmentName.Disabled)
                {
                    BestFitDestinationAid(sourceVirtualHearingAid, presetMapEntry.DestinationIndex, presetMapEntry);
                }
            }
        }

        /// <summary>
        /// Builds a target from the source preset's modeled output. It applies that target together
        /// with the environment to the mapped destination preset, skipping the memory offset.
        /// </summary>
        private void BestFitDestinationAid(IVirtualHearingAid sourceVirtualHearingAid, int presetIndex, PresetMapping presetMapping)
        {
            var sourceEnvironmentsFeature = sourceVirtualHearingAid.GetComponent<IEnvironmentsFeature>();
            if (sourceEnvironmentsFeature == null)
            {
                throw new InvalidOperationException("Source aid for SwapFit is missing the IEnvironmentsFeature Feature.  This should never happen.");
            }

            ITarget sourceTarget = GetTargetFromSourceAidResponse(sourceVirtualHearingAid, presetMapping.SourceIndex, presetMapping.DestinationIndex);
            _bestFitService.ApplyBestFitAndEnvironmentSingle(presetMapping.DestinationIndex, sourceTarget, TargetMatchContext.SwapFit, skipMemoryOffset: true);
        }

        /// <summary>
        /// Target-matches every eligible preset pair under the same filter as the best fit. It then
        /// generates and applies a streaming target for the destination's star-normal preset.
        /// </summary>
        private void TargetMatchDestinationAid(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap)
        {
            var sourceEnvironmentFeature = sourceVirtualHearingAid.GetComponent<IEnvironmentsFeature>();
            foreach (PresetMapping presetMapEntry in presetMap)
            {
                if (IsPresetSupportedForSwapFitting(presetMapEntry.DestinationIndex) && sourceEnvironmentFeature.FeaturePresets.PresetIndexes.Contains(presetMapEntry.SourceIndex) &&
                    sourceEnvironmentFeature.FeaturePresets[presetMapEntry.SourceIndex].Environment.Position != EnvironmentName.Disabled && _environmentsFeature.FeaturePresets[presetMapEntry.DestinationIndex].Environment.Position != EnvironmentName.Disabled)
                {
                    MatchSourceTargetInDestinationAid(sourceVirtualHearingAid, presetMapEntry.SourceIndex, presetMapEntry.DestinationIndex);
                }
            }

            FittingFormulaName fittingFormulaName = _fittingConfigurationFeature.FittingFormula.Position;
            var starNormalPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();
            // The streaming target uses the destination's fitting formula, speech input at 50, 65,
            // 80 and 200 dB SPL, and the Hearts coupler.
            ITarget streamingTarget = _targetGenerationService.GenerateTargetForFittingFormula(fittingFormulaName, starNormalPresetIndex, new List<int>(new[] {50, 65, 80, 200}), CouplerMode.Hearts, LevelUnit.DBSPL, inputStimulusType: InputStimulusType.Speech, environmentOverride: EnvironmentName.Streaming);
            _targetMatchBestFitSubService.ApplyStreamingTargetMatch(streamingTarget, TargetMatchContext.SwapFit, BinauralSynchronizationKey);
        }

        private bool IsPresetSupportedForSwapFitting(int presetIndex)
        {
            // Only presets listed as fitting presets in the preset configuration take part in best
            // fit or target match.
            return _presetConfiguration.FittingPresets.Contains(presetIndex);
        }

        private void MatchSourceTargetInDestinationAid(IVirtualHearingAid sourceVirtualHearingAid, int sourcePresetIndex, int targetPresetIndex)
        {
            _categorizedLogger.Debug("Matching source target to destination");

            ITarget sourceTarget = GetTargetFromSourceAidResponse(sourceVirtualHearingAid, sourcePresetIndex, targetPresetIndex);
            _targetMatchBestFitSubService.ApplyBestFit(targetPresetIndex, sourceTarget, TargetMatchContext.SwapFit);
        }

        /// <summary>
        /// Null choices leave both the options and AcousticOptionsHaveChanged untouched. Choices
        /// are also ignored when the acoustic options feature is absent.
        /// </summary>
        private void ApplyAcousticOptionChoicesDestinationAid(AcousticOptionChoices acousticOptionChoices)
        {
            if (acousticOptionChoices == null)
            {
                return;
            }

            if (_acousticOptionsFeature != null)
            {
                _acousticOptionsFeature.ApplyAcousticOptionChoices(acousticOptionChoices);
                AcousticOptionsHaveChanged = AcousticOptionsHasChangedAfterChoices();
            }
        }

        /// <summary>
        /// When the options changed, clears data measured under the old acoustics. Measured
        /// real-ear optimization data is cleared for V1 and V2 only. Feedback cancellation settings
        /// are cleared only when initialization is Complete or PartlyInitialized. Self-check test
        /// data is cleared only when it is not simulated.
        /// </summary>
        private async Task ClearDataAffectedByAcousticOptionsIfNeededAsync()
        {
            if (AcousticOptionsHaveChanged)
            {
                switch (_measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature)
                {
                    case IAcousticModelOptimizationV1SubFeature fineTuneFeature:
                        fineTuneFeature.ClearAllMeasuredData();
                        break;
                    case IAcousticModelOptimizationV2SubFeature fineTuneFeatureV2:
                        fineTuneFeatureV2.ClearAllMeasuredData();
                        break;
                }

                if (_fbcInitializationService?.DeviceInitializationState == FeedbackCancellerInitializationState.Complete || _fbcInitializationService?.DeviceInitializationState == FeedbackCancellerInitializationState.PartlyInitialized)
                {
                    await _fbcInitializationService.ClearFeedbackCancellationSettingsAsync().ConfigureAwait(false);
                }

                if (_selfCheckService != null && _selfCheckService.IsDataSimulated == false)
                {
                    await _selfCheckService.ClearTestDataAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Compares six option positions with the snapshot and reports a change if any one differs.
        /// The snapshot must exist, or this throws.
        /// </summary>
        private bool AcousticOptionsHasChangedAfterChoices()
        {
            if (_initialAcousticOptionValues == null)
            {
                throw new InvalidOperationException("The CaptureInitialState method must be called before calling CopySettingsFromAsync so the SwapFitService can use it to compare before and after states");
            }

            if (_initialAcousticOptionValues?.RicReceiverType == _acousticOptionsFeature.RicReceiverType?.Position)
            {
                if (_initialAcousticOptionValues?.BteConnector == _acousticOptionsFeature.BteConnector?.Position)
                {
                    if (_initialAcousticOptionValues?.TubeSize == _acousticOptionsFeature.TubeSize?.Position)
                    {
                        if (_initialAcousticOptionValues?.Earpiece == _acousticOptionsFeature.Earpiece?.Position)
                        {
                            if (_initialAcousticOptionValues?.Earbud == _acousticOptionsFeature.Earbud?.Position)
                            {
                                if (_initialAcousticOptionValues?.ModelingVent == _acousticOptionsFeature.ModelingVent?.Position)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the target the destination should reproduce. The source preset's modeled speech
        /// response at 50, 65 and 80 dB in the DualMic coupler is converted to the Hearts acoustic
        /// view, using the destination preset's environment and the fitting formula. Each level is
        /// stored under its input level category.
        /// </summary>
        private ITarget GetTargetFromSourceAidResponse(IVirtualHearingAid sourceVirtualHearingAid, int sourcePresetIndex, int targetPresetIndex)
        {
            var sourceInputStimulusProviderService = sourceVirtualHearingAid.GetComponent<IInputStimulusProviderService>();
            var sourceModelingResponseService = sourceVirtualHearingAid.GetComponent<IModelingResponseService>();
            CouplerMode couplerMode = CouplerMode.DualMic;
            const LevelUnit outputSplUnit = LevelUnit.DBSPL;
            var inputLevels = new List<int>(new[] { 50, 65, 80 });
            IReadOnlyDictionary<int, Spectrum> response = sourceModelingResponseService.GetModeledResponse(sourcePresetIndex, inputLevels, couplerMode, outputSplUnit, InputStimulusType.Speech);
            EnvironmentName targetPresetEnvironment = _environmentsFeature.FeaturePresets[targetPresetIndex].Environment.Position;
            FittingFormulaName targetPresetFittingFormula = _fittingConfigurationFeature.FittingFormula.Position;
            // Takes the spectrum definition from the first response entry, so an empty response
            // throws here.
            SpectrumDefinition spectrumDefinition = response.Values.First().Definition;
            IReadOnlyDictionary<int, Spectrum> inputStimulus = sourceInputStimulusProviderService.GetInputStimulus(inputLevels, InputStimulusType.Speech, sourcePresetIndex, targetPresetFittingFormula, spectrumDefinition, Bandwidth.Regular, !targetPresetEnvironment.IsNonAcousticEnvironment);

            var target = new Target(_patientData, false, targetPresetFittingFormula, true);
            // The input stimulus keys drive the loop, so each key must also be present in the
            // response, or the dictionary lookup throws.
            foreach (int rawInputLevel in inputStimulus.Keys)
            {
                var spectrum = new FittingSpectrum(response[rawInputLevel], inputStimulus[rawInputLevel], rawInputLevel, couplerMode, InputStimulusType.Speech, outputSplUnit);
                spectrum = _acousticViewConversionService.ConvertToAcousticView(spectrum, CouplerMode.Hearts, LevelUnit.DBSPL, targetPresetFittingFormula, targetPresetEnvironment.IsNonAcousticEnvironment);
                target.Add(FittingSpectrum.GetInputLevelCategory(rawInputLevel), spectrum);
            }

            // Maximum output is modeled at 200 dB and added as its own input level category
            // alongside the three speech levels.
            const int maxInputLevel = 200;
            var maxSpectrum = sourceModelingResponseService.GetMaxOutputFittingSpectrum(sourcePresetIndex, couplerMode, maxInputLevel, targetPresetFittingFormula);
            maxSpectrum = _acousticViewConversionService.ConvertToAcousticView(maxSpectrum, CouplerMode.Hearts, LevelUnit.DBSPL, targetPresetFittingFormula, targetPresetEnvironment.IsNonAcousticEnvironment);
            target.Add(FittingSpectrum.GetInputLevelCategory(maxInputLevel), maxSpectrum);
            foreach (KeyValuePair<InputLevelCategory, FittingSpectrum> spectrum in target)
            {
                _categorizedLogger.Debug($"Swap Source Target {spectrum.Key} {spectrum.Value.GetOutputSpectrum(Bandwidth.Regular).ToString("f3")}");
            }

            return target;
        }

        /// <summary>
        /// Keeps the new configuration, so a later copy compares destination matrices against the
        /// current hardware.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            _hearingAidConfiguration = newHearingAidConfiguration;
        }

        /// <summary>
        /// Must be called before CopySettingsFromAsync when choices will be passed. Without the
        /// acoustic options feature, no snapshot is taken, and none is needed.
        /// </summary>
        public void CaptureInitialState()
        {
            if (_acousticOptionsFeature != null)
            {
                _initialAcousticOptionValues = _acousticOptionsFeature.CaptureCurrentChoices();
            }
        }

        #endregion
    }
}

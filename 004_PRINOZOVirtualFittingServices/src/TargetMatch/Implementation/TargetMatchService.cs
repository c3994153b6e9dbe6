/*
 * Fits one side's hearing-aid response to an acoustic target for a preset memory or for the
 * streaming input. A match call looks up the controls for that input and may regenerate the target
 * from the current fitting formula. It then runs the matching algorithm either directly on the
 * live model or on a cloned virtual hearing aid, whose serialized result is copied back into the
 * live model. Adjustment hooks run before and after each preset match. When a binaural key is
 * given, synchronization data is handed between the two sides' services so that both matches share
 * one data object. OnDependenciesResolved must run before any match, because it builds the lookup
 * that every match reads.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.Streaming;
using PRINOZO.VirtualFitting.Features.TargetMatchNotifier;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Environments;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// Fields marked NeedsDependency are filled in by the component framework and not by the
    /// constructor. Fields marked Required = false may stay null, so every use of them is
    /// null-guarded. The NeedsBinauralDependency fields refer to the opposite ear's services.
    /// </summary>
    public class TargetMatchService : ITargetMatchService, IVirtualFittingService, ITargetMatchSideSynchronizer, IMatrixChangeListener, IDependencyResolutionListener
    {
        private readonly ITargetMatchAlgorithm _targetMatchAlgorithm;
        private IHearingAidConfiguration _hearingAidConfiguration;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        private readonly ILogicalParameterInterfaceVersion _logicalParameterInterfaceVersion;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly IVirtualHearingAidFactory _virtualHearingAidFactory;
        private readonly ITargetMatchNotifierTargetMatchServiceAccess _targetMatchNotifierService;
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Maps each model input source to the controls that are matched for it. It stays null
        /// until OnDependenciesResolved runs, and MatchResponseToTarget dereferences it without a
        /// check.
        /// </summary>
        private IDictionary<MecoModelInputSource, IMecoControls> _mecoControlsDictionary;

        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;
        [NeedsDependency]
        private readonly VirtualHearingAidCreationData _virtualHearingAidCreationData;
        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;
        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;
        [NeedsDependency]
        private readonly IModelingResponseService _realEarModel;
        [NeedsDependency]
        private readonly IPatientData _patientData;
        [NeedsDependency]
        private readonly ITargetPreferences _targetPreferences;
        [NeedsDependency]
        private readonly IVolumeControlFeature _volumeControlFeature;
        [NeedsDependency]
        private readonly IVolumeControlTransactionAccess _volumeControlTransactionAccess;
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency(Required = false)]
        private readonly IDirectionalityFeature _directionalityFeature;
        [NeedsDependency(Required = false)]
        private readonly IGainAcclimationFeature _gainAcclimationFeature;
        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationModelingService _frequencyTranslationModelingService;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;
        [NeedsDependency]
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;
        [NeedsDependency]
        private readonly ITargetGenerationService _targetGenerationService;
        [NeedsDependency]
        private readonly IReadOnlyList<IHasAdjustmentAffectedByTargetMatch> _adjustmentAffectedByTargetMatches;
        [NeedsDependency]
        private readonly IEnvironmentsService _environmentsService;
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;
        [NeedsDependency(Required = false)]
        private readonly IUserControlsFeature _userControlsFeature;
        [NeedsBinauralDependency]
        private readonly IFrequencyTranslationModelingService _otherSideFrequencyTranslationModelingService;


        [NeedsDependency(Required = false)]
        private readonly IAdaptiveTuningFeature _adaptiveTuningFeature;
        [NeedsDependency(Required = false)]
        private readonly IStreamingFeature _streamingFeature;
        [NeedsBinauralDependency]
        private readonly ITargetMatchSideSynchronizer _otherSideTargetMatchSynchronizer;

        public TargetMatchService(ITargetMatchAlgorithm targetMatchAlgorithm,
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IChannelConfiguration channelConfiguration,
            ITargetMatchNotifierTargetMatchServiceAccess targetMatchNotifierServiceAccess,
            Logger logger,
            IVirtualHearingAidFactory virtualHearingAidFactory = null)
        {
            _targetMatchAlgorithm = targetMatchAlgorithm;
            _hearingAidConfiguration = hearingAidConfiguration;
            _firmwareConfigurationVersion = firmwareConfigurationVersion;
            _logicalParameterInterfaceVersion = logicalParameterInterfaceVersion;
            _channelConfiguration = channelConfiguration;
            _targetMatchNotifierService = targetMatchNotifierServiceAccess;
            // ThrowIfNull makes a null logger fail at construction. The other arguments are stored
            // unchecked, including the optional factory, which may stay null and is passed on as
            // is to the clone factory.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            _virtualHearingAidFactory = virtualHearingAidFactory;
        }

        /// <summary>
        /// Builds the input-source lookup once all injected fields are set. It starts empty, so a
        /// missing meco feature still leaves a usable dictionary.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _mecoControlsDictionary = new Dictionary<MecoModelInputSource, IMecoControls>();

            if (_mecoFeature?.FeaturePresets != null)
            {
                // ToDictionary throws if two presets report the same ModelInputSource. Any earlier
                // empty dictionary is replaced here.
                _mecoControlsDictionary = _mecoFeature.FeaturePresets?.ToDictionary(
                    p => p.ModelInputSource,
                    p => (IMecoControls)p);
            }

            // The streaming controls are added with the indexer rather than Add, so an entry
            // already taken from the presets under the same source is overwritten instead of
            // throwing.
            if (_streamingFeature?.StreamingMecoControls != null)
            {
                IMecoControls streamingMecoControls = _streamingFeature.StreamingMecoControls;
                this._mecoControlsDictionary[streamingMecoControls.ModelInputSource] = streamingMecoControls;
            }
        }

        /// <summary>
        /// When true, every match takes the direct path on the live model instead of matching a
        /// clone and copying the result back.
        /// </summary>
        public bool AnimateTargetMatchForDebugging { get; set; }

        /// <summary>
        /// The delegate itself, not this service, is handed to the algorithm, for both the live
        /// match and the clone match.
        /// </summary>
        public event EventHandler<ChangingReserveGainEventArgs> ChangingReserveGainEvent;

        /// <summary>
        /// Converts the preset index to its model input source and delegates to the main overload,
        /// which does all the work.
        /// </summary>
        public void MatchResponseToTarget(int presetIndex, ITarget target, TargetMatchPurpose targetMatchPurpose, TargetMatchContext targetMatchContext, Guid? binauralSyncKey = null)
        {
            MatchResponseToTarget(presetIndex.ToMecoModelInputSource(), target, targetMatchPurpose, targetMatchContext, binauralSyncKey);
        }


        /// <summary>
        /// A null target throws before anything else. The binaural key is optional; without it no
        /// synchronization data is shared with the other side.
        /// </summary>
        public void MatchResponseToTarget(MecoModelInputSource modelInputSource, ITarget target, TargetMatchPurpose targetMatchPurpose, TargetMatchContext targetMatchContext, Guid? binauralSyncKey = null)
        {
            target.ThrowIfNull(nameof(target));

            // A missing streaming entry is a normal state, so it is logged and the method returns.
            // It returns before the start notification, so no started or complete notification is
            // sent. A missing entry for any other source throws.
            if (!_mecoControlsDictionary.TryGetValue(modelInputSource, out var mecoControls))
            {
                // Skip target match for streaming meco if it doesn't exist yet
                if (modelInputSource == MecoModelInputSource.Streaming)
                {
                    _categorizedLogger.Debug(FormattableString.Invariant($"Skipping target match for Streaming Meco: No MecoControls were found."));
                    return;
                }

                throw new InvalidOperationException($"Could not target match {modelInputSource}: No MecoControls were found.");
            }


            // This is fetched before the try block, so the finally block can always store it back
            // and send the completion notification, even when the match throws.
            TargetMatchSynchronizationData synchronizationData = GetSynchronizationDataAtStart(binauralSyncKey);
            try
            {
                _targetMatchNotifierService.NotifyTargetMatchStarted(targetMatchContext);

                // Streaming has no preset index here, so the pre-match adjustments and the
                // frequency-translation check run only for preset sources. For streaming the flag
                // stays false.
                int? presetIndex = modelInputSource.ToOptionalPresetIndex();
                // Manually created targets pass through unchanged. Otherwise a fresh target is
                // generated from the controls' current fitting formula.
                var target2cc = Get2CCTarget(target, modelInputSource);

                bool isFrequencyTranslationTurnedOn = false;
                if (presetIndex != null)
                {
                    ApplyPreTargetMatchAdjustmentChanges(presetIndex.Value, targetMatchPurpose);
                    isFrequencyTranslationTurnedOn = IsFrequencyTranslationTurnedOn(targetMatchPurpose, presetIndex.Value);
                }

                // The music environment forces the direct path below and is passed to the
                // algorithm as its music flag.
                var isInMusicCategory = mecoControls.GetCurrentEnvironment() == EnvironmentName.Music;


                if (AnimateTargetMatchForDebugging || isInMusicCategory)
                {
                    // In this path the algorithm changes the live models directly. The
                    // serialization transaction wraps the whole match.
                    using (_serializationOrchestrator.BeginSerializationTransaction())
                    {
                        _targetMatchAlgorithm.PerformTargetMatch(
                        _hearingAidConfiguration,
                        mecoControls,
                        target2cc,
                        _realEarModel,
                        _electroAcousticModel,
                        _channelConfiguration,
                        _targetGenerationService,
                        targetMatchPurpose,
                        _volumeControlFeature,
                        _volumeControlTransactionAccess,
                        _userControlsFeature,
                        _fittingConfigurationFeature,
                        _acousticOptionsFeature,
                        _environmentsFeature,
                        _patientInformationFeature,
                        ChangingReserveGainEvent,
                        isInMusicCategory,
                        isFrequencyTranslationTurnedOn,
                        _firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo(),
                        synchronizationData);
                    }
                }
                else
                {
                    // The clone receives copies of the target preferences and patient data and is
                    // matched in isolation. Only its serialized parameter values reach the live
                    // model afterwards.
                    IVirtualHearingAid clonedVha = CreateVhaMecoClone();


                    // When the match follows a memory change and the controls affect reserve gain,
                    // the live preset's values and the volume-control values are first loaded into
                    // the clone. The clone then starts from the current settings of that memory.
                    if (targetMatchContext == TargetMatchContext.MemoryChanged && mecoControls.AffectsReserveGain && modelInputSource.SourceIsPresetBased())
                    {
                        ReadOnlyModeledInstrumentValues valuesToSerialize = _serializationOrchestrator.SerializePreset((int)presetIndex);
                        valuesToSerialize.AddRange(_volumeControlFeature.SerializeForTargetMatch());
                        clonedVha.SerializationOrchestrator.Deserialize(valuesToSerialize.ToModeledValues(clonedVha.ElectroAcousticModel));
                    }

                    // Runs the algorithm against the clone's own components rather than the live
                    // ones.
                    TargetMatchClone(modelInputSource, targetMatchPurpose, target2cc, clonedVha, synchronizationData, isFrequencyTranslationTurnedOn);

                    // Reads the matched result back from the clone, either as the streaming block
                    // or as the block of the matched preset.
                    ReadOnlyModeledInstrumentValues modeledParameterValues = modelInputSource == MecoModelInputSource.Streaming
                        ? clonedVha.SerializationOrchestrator.SerializeStreaming() 
                        : clonedVha.SerializationOrchestrator.SerializePreset((int)presetIndex);

                    // Volume-control values are appended only when reserve gain is affected, in
                    // the same way they were loaded into the clone above.
                    if (mecoControls.AffectsReserveGain)
                    {
                        var clonedVolumeControlFeature = clonedVha.GetComponent<IVolumeControlFeature>();
                        modeledParameterValues.AddRange(clonedVolumeControlFeature.SerializeForTargetMatch());
                    }

                    // Gain-acclimation values are appended only if the clone exposes that
                    // component; a null result means there is nothing to carry over.
                    var dynamicEnjoyment = clonedVha.GetComponent<IGainAcclimationServiceAccess>();
                    if (dynamicEnjoyment != null)
                    {
                        modeledParameterValues.AddRange(dynamicEnjoyment.SerializeForTargetMatch());
                    }
                

                    // Copying the clone's values into the live model happens inside an
                    // event-suppression transaction, so the bulk deserialization runs under one
                    // suppression scope.
                    using (_modelChangedEventSuppressor.BeginTransaction())
                    {
                        _serializationOrchestrator.Deserialize(modeledParameterValues.ToModeledValues(_electroAcousticModel));
                    }
                
                    // Runs after the live model holds the matched values, so adaptive tuning is
                    // computed from the new parameters.
                    _adaptiveTuningFeature?.UpdateAdaptiveTuningValues();

                    // The volume-control positions are read from the clone and pushed through the
                    // live transaction access. Null step size, reserve gain or attenuation limit
                    // adjustments pass null positions.
                    if (mecoControls.AffectsReserveGain)
                    {
                        var clonedVolumeControlFeature = clonedVha.GetComponent<IVolumeControlFeature>();
                        _volumeControlTransactionAccess.UpdateVolumeControlAdjustmentPositionsInATransaction(
                            clonedVolumeControlFeature.StepSize?.Position,
                            clonedVolumeControlFeature.ReserveGain?.Position,
                            clonedVolumeControlFeature.AttenuationLimit?.Position,
                            true);
                    }
                }

                // Post-match hooks and the stream-boost step run for preset sources only, on both
                // the direct and the clone path.
                if (modelInputSource.SourceIsPresetBased())
                {
                    // The flag passed to the hooks is true only when the context is
                    // PresetReconfiguredByUser.
                    ApplyPostTargetMatchAdjustmentChanges((int)presetIndex, targetMatchContext == TargetMatchContext.PresetReconfiguredByUser);
                    BestFitService.ApplyFirstTargetMatchToStreamBoostMemoryIfNecessary(presetIndex.Value, _environmentsFeature, _environmentsService, _fittingConfigurationFeature, _presetConfiguration, targetMatchPurpose);
                }
            }
            finally
            {
                // Runs whether the match succeeded or threw, so the other side can still find the
                // data and listeners always get the completion after a start.
                SetSynchronizationDataAtEnd(synchronizationData);
                _targetMatchNotifierService.NotifyTargetMatchComplete();
            }
        }

        /// <summary>
        /// During best fit, the frequency-translation setting may not be applied yet, so the
        /// sub-service predicts whether it will be turned on. For other purposes, the preset's
        /// current enabled adjustment is read instead.
        /// </summary>
        private bool IsFrequencyTranslationTurnedOn(TargetMatchPurpose targetMatchPurpose, int presetIndex)
        {
            // An absent frequency-translation feature means translation is treated as off. The
            // prediction also reads the other side's modeling service and the preset's current
            // environment position.
            if (targetMatchPurpose == TargetMatchPurpose.TargetMatchDuringBestFit)
            {
                if (_frequencyTranslationFeature == null) { return false; }
                return FrequencyTranslationBestFitSubService.WillFrequencyTranslationBeTurnedOn(
                    _frequencyTranslationFeature, _frequencyTranslationModelingService,
                    _otherSideFrequencyTranslationModelingService, _directionalityFeature,
                    _environmentsFeature.FeaturePresets[presetIndex].Environment.Position, presetIndex);
            }

            // The null-conditional chain yields null when the feature or the preset entry is
            // missing, and null counts as off.
            var frequencyTranslationAdjustment = _frequencyTranslationFeature?.FeaturePresets[presetIndex]?.IsFrequencyTranslationEnabled;
            return frequencyTranslationAdjustment != null 
                && frequencyTranslationAdjustment.Position;
        }

        /// <summary>
        /// Lets each registered subject adjust the preset before matching, then applies the
        /// gain-acclimation reset.
        /// </summary>
        private void ApplyPreTargetMatchAdjustmentChanges(int presetIndex, TargetMatchPurpose targetMatchPurpose)
        {
            // A null list returns early, so in that case the gain-acclimation step in this method
            // is skipped as well.
            if (_adjustmentAffectedByTargetMatches == null)
            {
                return;
            }

            foreach (IHasAdjustmentAffectedByTargetMatch subject in _adjustmentAffectedByTargetMatches)
            {
                subject.ApplyPreTargetMatchAdjustmentChange(presetIndex);
            }

            // Runs after the subjects' pre-match changes, so the experience level is set last.
            SetGainAcclimation(targetMatchPurpose);
        }

        /// <summary>
        /// Mirrors the pre-match loop after matching and passes each subject the flag chosen by the
        /// caller.
        /// </summary>
        private void ApplyPostTargetMatchAdjustmentChanges(int presetIndex, bool isTargetMatchDuringMemoryChange)
        {
            if (_adjustmentAffectedByTargetMatches == null)
            {
                return;
            }

            foreach (IHasAdjustmentAffectedByTargetMatch subject in _adjustmentAffectedByTargetMatches)
            {
                subject.ApplyPostTargetMatchAdjustmentChange(presetIndex, isTargetMatchDuringMemoryChange);
            }
        }

        /// <summary>
        /// Skipped when the feature is absent, and for the two purposes that must keep the current
        /// experience level.
        /// </summary>
        private void SetGainAcclimation(TargetMatchPurpose targetMatchPurpose)
        {
            if (_gainAcclimationFeature == null)
            {
                return;
            }

            if (targetMatchPurpose == TargetMatchPurpose.TargetMatchWithoutExperienceLevelReset ||
                targetMatchPurpose == TargetMatchPurpose.TargetMatchDuringSwapFit)
            {
                return;
            }

            // Automatic acclimation is switched off first, so the manual level set next is the one
            // that stays in effect.
            if (_gainAcclimationFeature.IsInAutomaticMode)
            {
                _gainAcclimationFeature.AutomaticGainAcclimation.IsEnabled.Position = false;
            }

            // Manual acclimation is forced to Experienced for all other purposes, whether
            // automatic mode was on or not.
            _gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.Position = GainExperience.Experienced;
        }

        /// <summary>
        /// New TargetPreferences and PatientData objects are built from the live values, so the
        /// clone does not hold the live preference and patient objects.
        /// </summary>
        private IVirtualHearingAid CreateVhaMecoClone()
        {
            var targetPreferences = new TargetPreferences(_targetPreferences.BinauralCorrection, _targetPreferences.AirBoneGapCorrectionPercentage);
            var patientData = new PatientData(_patientData.Birthdate, _patientData.Gender);
            _categorizedLogger.Info(FormattableString.Invariant($"Creating VHA clone for target match. BC: {_targetPreferences.BinauralCorrection} ABG: {_targetPreferences.AirBoneGapCorrectionPercentage} Birthdate: {_patientData.Birthdate} Gender: {_patientData.Gender}"));

            // The clone is keyed by the current hearing-aid configuration, which
            // AfterMatrixChanged may have replaced. The live serialization orchestrator and the
            // creation data are also passed, and the class name is supplied as a label.
            return MecoVirtualHearingAidFactory.CreateClonedVirtualHearingAid(
                _hearingAidConfiguration.ToHearingAidConfigurationKey(),
                _firmwareConfigurationVersion,
                _logicalParameterInterfaceVersion,
                patientData,
                targetPreferences,
                _serializationOrchestrator,
                _virtualHearingAidCreationData,
                GetType().Name,
                _virtualHearingAidFactory);
        }

        /// <summary>
        /// Returns a target generated for matching at the four fixed input levels, in situ, in
        /// Db50Vsl units with a soft stimulus.
        /// </summary>
        private ITarget Get2CCTarget(ITarget target, MecoModelInputSource modelInputSource)
        {
            // A manual target is returned as given, so the current fitting formula is not
            // consulted.
            if (target.CreatedManually)
            {
                return target;
            }
            // The fourth level, 200, is part of the fixed list handed to target generation and is
            // passed unchanged.
            IReadOnlyList<int> adaptiveFormulaTargetInputLevels = new List<int> { 50, 65, 80, 200 };

            // The indexer throws if the source has no controls. The main method has already
            // checked this for every call it makes.
            FittingFormulaName fittingFormula = _mecoControlsDictionary[modelInputSource].GetCurrentFittingFormula();
           
            // Streaming has no preset index, so its target is generated against the star-normal
            // preset index and the Streaming environment.
            int presetIndex = modelInputSource.ToOptionalPresetIndex() ?? _environmentsFeature.GetStarNormalPresetIndex();
            EnvironmentName environemntToUse = null;
            // For preset sources the environment stays null and is passed as null.
            if (modelInputSource == MecoModelInputSource.Streaming)
            {
                environemntToUse = EnvironmentName.Streaming;
            }

            _categorizedLogger.Info(FormattableString.Invariant($"Generating {fittingFormula} target for target matching of {modelInputSource}"));
            return _targetGenerationService.GenerateTargetForFittingFormula(fittingFormula, presetIndex, adaptiveFormulaTargetInputLevels, CouplerMode.InSitu, LevelUnit.Db50Vsl, InputStimulusType.Soft, null, environemntToUse);
        }
        /// <summary>
        /// Resolves all of the clone's components and runs the algorithm on them. Only the channel
        /// configuration, the reserve-gain event delegate and the synchronization data come from
        /// the live service.
        /// </summary>
        private void TargetMatchClone(MecoModelInputSource modelInputSource, TargetMatchPurpose targetMatchPurpose,
            ITarget target2cc, IVirtualHearingAid clonedVha, TargetMatchSynchronizationData targetMatchSyncData, bool isFrequencyTranslationTurnedOn)
        {
            var clonedMecoFeature = clonedVha.GetComponent<IMecoFeature>();
            var clonedStreamingFeature = clonedVha.GetComponent<IStreamingFeature>();

            // Non-preset sources take the clone's streaming controls; preset sources take the
            // clone's preset at the same index.
            IMecoControls clonedMecoControls;
            if (!modelInputSource.SourceIsPresetBased())
            {
                clonedMecoControls = clonedStreamingFeature.StreamingMecoControls;
            }
            else
            {
                var presetIndex = modelInputSource.ToPresetIndex();
                clonedMecoControls = clonedMecoFeature.FeaturePresets[presetIndex];
            }
            var clonedElectroAcousticModel = clonedVha.ElectroAcousticModel;
            var clonedSerializationOrchestrator = clonedVha.SerializationOrchestrator;
            var clonedRealEarModel = clonedVha.GetComponent<IModelingResponseService>();
            var clonedVolControlFeature = clonedVha.GetComponent<IVolumeControlFeature>();
            var clonedVolumeControlTransactionAccess = clonedVha.GetComponent<IVolumeControlTransactionAccess>();
            var clonedUserControlsFeature = clonedVha.GetComponent<IUserControlsFeature>();
            var clonedFittingConfigurationFeature = clonedVha.GetComponent<IFittingConfigurationFeature>();
            var clonedGainAcclimationFeature = clonedVha.GetComponent<IGainAcclimationFeature>();
            var clonedAcousticTuningFeature = clonedVha.GetComponent<IAcousticOptionsFeature>();
            var clonedFrequencyTranslationCompressionFeature = clonedVha.GetComponent<IFrequencyTranslationFeature>();
            var clonedEnvironmentsFeature = clonedVha.GetComponent<IEnvironmentsFeature>();
            var clonedPatientInformationFeature = clonedVha.GetComponent<IPatientInformationFeature>();

            _categorizedLogger.Debug(FormattableString.Invariant($"Target matching cloned VHA"));
            using (clonedSerializationOrchestrator.BeginSerializationTransaction())
            {
                // Here the target generation service is passed as null and the music flag as
                // false, because music-category matches never reach the clone path.
                _targetMatchAlgorithm.PerformTargetMatch(
                clonedVha.HearingAidConfiguration,
                clonedMecoControls,
                target2cc,
                clonedRealEarModel,
                clonedElectroAcousticModel,
                _channelConfiguration,
                null,
                targetMatchPurpose,
                clonedVolControlFeature,
                clonedVolumeControlTransactionAccess,
                clonedUserControlsFeature,
                clonedFittingConfigurationFeature,
                clonedAcousticTuningFeature,
                clonedEnvironmentsFeature,
                clonedPatientInformationFeature,
                ChangingReserveGainEvent,
                false,
                isFrequencyTranslationTurnedOn,
                _firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo(),
                targetMatchSyncData);
            }
        }

        /// <summary>
        /// Holds the data from this side's last synchronized match. The other side reads it to
        /// decide whether to share the same object.
        /// </summary>
        public TargetMatchSynchronizationData SynchronizationData { get; private set; }

        /// <summary>
        /// A null key means no binaural sync. Example: the left side matches first with key K;
        /// neither side holds K, so new data for K is created. The right side then matches with K
        /// and finds K on the left, so it reuses that same object.
        /// </summary>
        private TargetMatchSynchronizationData GetSynchronizationDataAtStart(Guid? binauralSyncKey)
        {
            if (binauralSyncKey == null)
            {
                return null;
            }

            // Data stored under a different key is dropped, so old data is not kept alongside a
            // new key.
            if (SynchronizationData?.BinauralSynchronizationKey != binauralSyncKey)
            {
                SynchronizationData = null;
            }

            // The other side's data object is returned by reference, so both algorithm runs work
            // on the same instance.
            if (_otherSideTargetMatchSynchronizer.SynchronizationData?.BinauralSynchronizationKey == binauralSyncKey)
            {
                return _otherSideTargetMatchSynchronizer.SynchronizationData;
            }

            // A fresh object is created when the other side has no data for this key. This side's
            // stored data is cleared until SetSynchronizationDataAtEnd stores the new object.
            SynchronizationData = null;
            return new TargetMatchSynchronizationData(binauralSyncKey.Value);
        }

        /// <summary>
        /// A null argument means the match was not synchronized, and the stored data is left as it
        /// was.
        /// </summary>
        private void SetSynchronizationDataAtEnd(TargetMatchSynchronizationData data = null)
        {
            if (data == null)
            {
                return;
            }

            // Whether or not the other side holds the same key, the property ends up holding data,
            // because the assignment below always follows.
            if (_otherSideTargetMatchSynchronizer?.SynchronizationData?.BinauralSynchronizationKey == data.BinauralSynchronizationKey)
            {
                SynchronizationData = null;
            }

            SynchronizationData = data;
        }

        /// <summary>
        /// Replaces the configuration that later direct matches and later clones use. Matches that
        /// have already finished are not redone.
        /// </summary>
        public void AfterMatrixChanged(
          IHearingAidConfiguration newHearingAidConfiguration,
          RicReceiverType newReceiver)
        {
            this._hearingAidConfiguration = newHearingAidConfiguration;
        }
    }
}

/*
 * Assigns an environment to each hearing-aid preset and re-derives the settings that depend on it
 * whenever an environment position changes. The constructor subscribes to every feature preset's
 * Environment.PositionChanged, so outside changes and forced changes both end in
 * ApplyEnvironmentChanges. A forced change passes its options to that handler through two mutable
 * fields, which it sets around the position assignment and then restores. ApplyEnvironmentChanges
 * updates thresholds, runs component adjustments and sorted sub-services, may generate and match a
 * target, updates compression and manages feedback, all inside a model-change transaction and a
 * serialization transaction. InitializeEnvironmentsToDefaults builds a preset-to-environment map
 * from configuration, overrides it by age group and preset kind, and forces each entry. The
 * constructor does not assign the fields marked NeedsDependency, so every method that uses them
 * needs them supplied before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.VirtualFitting.Services.TargetMatch;
using PRINOZO.VirtualFitting.Services.ThresholdKneepointUpdate;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation
{
    /// <summary>
    /// Serves as both the environments service and a virtual-fitting service. All environment work
    /// for every preset runs through the one ApplyEnvironmentChanges pipeline, whichever entry
    /// point starts it.
    /// </summary>
    public class EnvironmentsService : IEnvironmentsService, IVirtualFittingService
    {
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly IPresetConfiguration _presetConfiguration;
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;

        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// When true, InitializeEnvironmentsToDefaults sets fitting presets 1 to 3 to Disabled.
        /// This overrides every age-group rule.
        /// </summary>
        private readonly bool _setMemories234ToDisabledOnCustoms;

        /// <summary>
        /// The PositionChanged lambdas read these two options when the event fires, not when they
        /// subscribe. Only ForceEnvironmentAndApplyOffsetsInternal changes them, and it restores
        /// them in a finally block, so any other position change uses these defaults (true and
        /// false).
        /// </summary>
        private bool _positionChangeUseStarNormalPresetAsSource = true;
        private bool _positionChangeUseTargetMatchOffsetsOnly;

        /// <summary>
        /// Run in the order SortableTypeUtils.ProcessSortableTypes gives them. When
        /// target-match-only offsets are requested, only those with ApplyChangesOnTargetMatch set
        /// take part.
        /// </summary>
        [NeedsDependency, FulfillsDependencies]
        private readonly IEnumerable<IEnvironmentsSubService> _featureSubServices;
        /// <summary>
        /// Optional, and called through a null-conditional in UpdateThresholds, so a missing
        /// service skips the kneepoint update.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IThresholdKneepointUpdateService _thresholdKneepointUpdateService;
        [NeedsDependency]
        private readonly IEnvironmentConfigurationProvider _environmentConfigurationProvider;

        /// <summary>
        /// Filtered by PresetIndex for each change. A null collection is treated as empty by both
        /// adjustment helpers.
        /// </summary>
        [NeedsDependency(Rebindable = true)]
        private readonly IEnumerable<IHasAdjustmentAffectedByEnvironment> _componentsWithEnvironmentAdjustmentChanges;
        [NeedsDependency]
        private readonly ITargetMatchService _targetMatchService;
        [NeedsDependency]
        private readonly ITargetGenerationService _targetGenerationService;
        [NeedsDependency]
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;
        /// <summary>
        /// Optional. UpdateThresholds checks it for null before reading its presets.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _advancedEnvironmentClassificationFeature;

        /// <summary>
        /// Optional. When null, BeginStoreGainAcclimationTransaction returns a transaction that
        /// restores nothing.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IGainAcclimationFeature _gainAcclimationFeature;

        /// <summary>
        /// Checked for null before each notification, although it is marked as a required
        /// dependency.
        /// </summary>
        [NeedsDependency]
        private readonly IEnumerable<IStarNormalPresetIndexChangedListener> _starNormalPresetIndexChangedListeners;

        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;

        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;

        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

        [NeedsDependency]
        private readonly IPresetEnabledFeature _presetEnabledFeature;

        /// <summary>
        /// Optional. Feedback-potential management is skipped when it is absent.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFeedbackPotentialBestFitSubService _feedbackPotentialBestFitSubservice;

        /// <summary>
        /// For a change to Disabled, this is raised before the threshold and serialization work.
        /// For any other environment it is raised after that work. Either way it fires once per
        /// applied change.
        /// </summary>
        public event EventHandler RefreshMuteStatus;

        public EnvironmentsService(
            IHearingAidConfiguration hearingAidConfiguration,
            IPresetConfiguration presetConfiguration,
            IPatientInformationFeature patientInformationFeature,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IEnvironmentsFeature environmentsFeature,
            bool setMemories234ToDisabledOnCustoms)
        {
            // Each required constructor argument goes through ThrowIfNull with its own parameter
            // name, so a missing argument is reported by name.
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _presetConfiguration = presetConfiguration.ThrowIfNull(nameof(presetConfiguration));
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
            _setMemories234ToDisabledOnCustoms = setMemories234ToDisabledOnCustoms;

            // Each iteration gets its own foreach variable, so every handler keeps its own
            // preset's index. Handlers reach ApplyEnvironmentChanges with gain-acclimation state
            // kept, because that is the default of OnEnvironmentPositionChanged.
            foreach (var environmentsFeaturePreset in _environmentsFeature.FeaturePresets)
                environmentsFeaturePreset.Environment.PositionChanged += (sender, args) => OnEnvironmentPositionChanged(environmentsFeaturePreset.PresetIndex, args,
                    _positionChangeUseStarNormalPresetAsSource, _positionChangeUseTargetMatchOffsetsOnly);
        }

        /// <summary>
        /// Computes default environments for every configured preset and forces each one. The
        /// result depends on the age group, on the flag for memories 2 to 4, and on whether a
        /// preset is mobile or streaming. With skipEnvironmentSync, binaural synchronisation is
        /// suppressed for each preset while it is forced.
        /// </summary>
        public void InitializeEnvironmentsToDefaults(
            PatientAgeGroup? patientAgeGroup = null,
            bool skipEnvironmentSync = false)
        {
            // An explicitly passed age group takes precedence over the one stored in the patient
            // information feature.
            PatientAgeGroup activePatientAgeGroup = patientAgeGroup ?? _patientInformationFeature.PatientAgeGroup;
            // Keeps only the configured defaults whose key is a fitting preset. The resulting
            // dictionary is then overwritten, and later gets mobile and streaming keys added.
            var environmentDefaults = _environmentConfigurationProvider.GetEnvironmentConfiguration(_hearingAidConfiguration.HearingAidConfigurationId)
                .EnvironmentDefaults.Where(configuration => _presetConfiguration.FittingPresets.Contains(configuration.Key)).ToDictionary();

            // True for every non-Adult group, Pediatric included, so the telecoil rule and the
            // blanket Disabled rule below apply to all of them.
            bool isKidsAids = activePatientAgeGroup != PatientAgeGroup.Adult;
            // First and Last follow the enumeration order of FittingPresets. An empty
            // FittingPresets makes First throw.
            int minPresetIdx = _presetConfiguration.FittingPresets.First();
            int maxPresetIdx = _presetConfiguration.FittingPresets.Last();

            foreach (var presetIdx in _presetConfiguration.FittingPresets)
            {
                // Only presets 1 to 3 get age-based or custom overrides. Every other fitting
                // preset keeps its configured default unless it is mobile or streaming.
                if (presetIdx < 1 || presetIdx > 3) continue;
                if (_setMemories234ToDisabledOnCustoms)
                {
                    // all memories Musc+ Adv+ (1635)
                    environmentDefaults[presetIdx] = EnvironmentName.Disabled;
                    continue;
                }
                // Worked example for Pediatric with FittingPresets {1,2,3}: preset 1 gets
                // PediatricNoise, or Disabled if its map lacks PediatricNoise. Preset 2 falls
                // through to Disabled. Preset 3 is the max but not the min, so it takes the first
                // available telecoil or telephone environment. With FittingPresets {1} only,
                // preset 1 is both min and max, so it ends up Disabled.
                if (presetIdx == 1 && presetIdx != maxPresetIdx && activePatientAgeGroup == PatientAgeGroup.Pediatric)
                {
                    // Feature preset 1 is indexed directly, which is the same preset as presetIdx
                    // in this branch.
                    environmentDefaults[presetIdx] = GetFirstEnvironmentPresentInPositionMap(_environmentsFeature.FeaturePresets[1].Environment.PositionMap,
                        EnvironmentName.PediatricNoise, // S1DirEnv
                        EnvironmentName.Disabled);
                    continue;
                }
                // Applies only when the last fitting preset is not also the first, and it lies
                // within 1 to 3. The candidates are tried in the order given, with Disabled as the
                // final fallback.
                if (presetIdx != minPresetIdx && presetIdx == maxPresetIdx && isKidsAids)
                {
                    environmentDefaults[presetIdx] = GetFirstEnvironmentPresentInPositionMap(_environmentsFeature.FeaturePresets[presetIdx].Environment.PositionMap,
                        EnvironmentName.AutomaticTelecoil, // S2AutoEnv
                        EnvironmentName.AutomaticTelephone, // S2AutoEnv_P
                        EnvironmentName.Telecoil, // S2Env
                        EnvironmentName.Telephone, // S2Env_P
                        EnvironmentName.Disabled);
                    continue;
                }
                // Any remaining kids preset in 1 to 3 is disabled. Adults keep the configured
                // default.
                if (isKidsAids)
                    environmentDefaults[presetIdx] = EnvironmentName.Disabled;
            }

            // disable P4 on memories 1-3
            if (environmentDefaults.TryGetValue(3, out EnvironmentName matchAnyAdultUsageMemories) &&
                matchAnyAdultUsageMemories == EnvironmentName.Disabled)
            {
                // Runs only when preset 3 has an entry whose value is Disabled. The
                // null-conditional skips the call when the feature exposes no preset-four setting.
                _presetEnabledFeature.IsPresetFourInRotation?.SetPositionEvenIfDisabled(false);
            }

            // Mobile presets become PatientConfigured. This overwrites any value chosen above,
            // including a Disabled value for presets 1 to 3.
            foreach (var presetIdx in _presetConfiguration.MobilePresets)
            {
                environmentDefaults[presetIdx] = EnvironmentName.PatientConfigured;
            }

            // Runs after the mobile loop, so a preset that is both mobile and auto-streaming or
            // speech-playback ends up as Streaming.
            foreach (var presetIdx in _presetConfiguration.Where(kvp => kvp.Value.IsAutoStreaming || kvp.Value.IsInputReferredSpeechPlayback).Select(kvp => kvp.Key))
            {
                environmentDefaults[presetIdx] = EnvironmentName.Streaming;
            }

            // Every entry is forced, even when it already equals the current position. Forcing an
            // unchanged position still reapplies offsets from the star-normal source.
            foreach (KeyValuePair<int, EnvironmentName> kvp in environmentDefaults)
            {
                int idx = kvp.Key;
                EnvironmentName eName = kvp.Value;
                ForceEnvironmentAndApplyOffsetsInternal(idx, eName, skipEnvironmentSync: skipEnvironmentSync);
            }
        }

        /// <summary>
        /// Returns the first candidate that the position map contains, checking candidates in
        /// argument order. Throws InvalidOperationException when none is present, even though the
        /// callers pass Disabled as the final candidate.
        /// </summary>
        private static EnvironmentName GetFirstEnvironmentPresentInPositionMap(
            IPositionMap<EnvironmentName> posMap, params EnvironmentName[] environmentsToFind)
        {
            for (int i = 0; i < environmentsToFind.Length; i++)
            {
                if (posMap.ContainsPosition(environmentsToFind[i]))
                    return environmentsToFind[i];
            }

            throw new InvalidOperationException("No Environment found in PositionMap.");
        }

        /// <summary>
        /// Handler for PositionChanged. It forwards to ApplyEnvironmentChanges with the options
        /// captured by the subscribing lambda.
        /// </summary>
        private void OnEnvironmentPositionChanged(
            int targetPresetIndex,
            PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs,
            bool useStarNormalPresetAsSource = true,
            bool useTargetMatchOffsetsOnly = false,
            bool maintainGainAcclimationState = true)
        {
            ApplyEnvironmentChanges(targetPresetIndex, positionChangedEventArgs,
                useStarNormalPresetAsSource, useTargetMatchOffsetsOnly, maintainGainAcclimationState);
        }

        /// <summary>
        /// Applies every consequence of an environment change on one preset. A deserializing change
        /// only reruns the sub-services. Any other change runs thresholds, adjustments,
        /// sub-services, an optional target match, compression, final adjustments and feedback
        /// management. It then raises mute refresh and may notify star-normal listeners.
        /// </summary>
        private void ApplyEnvironmentChanges(
            int targetPresetIndex,
            PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs,
            bool useStarNormalPresetAsSource = true,
            bool useTargetMatchOffsetsOnly = false,
            bool maintainGainAcclimationState = true)
        {
            // The target preset is passed to GetLowestNormalPresetIndex only for a real change
            // that is not a deserialization. A reapply with the same position, or a load from
            // serialized data, passes null.
            int[] adaptationReset = null;
            if (positionChangedEventArgs.OldPosition != positionChangedEventArgs.NewPosition && !positionChangedEventArgs.IsDeserializing)
                adaptationReset = new int[] { targetPresetIndex };
            // With useStarNormalPresetAsSource false, the preset copies from itself. For example,
            // forcing preset 2 this way gives the sub-services 2 as both target and source.
            int normalPresetIndexToCopyFrom = useStarNormalPresetAsSource
                ? _environmentsFeature.GetLowestNormalPresetIndex(adaptationReset)
                : targetPresetIndex;
            IEnumerable<IEnvironmentsSubService> subServices = useTargetMatchOffsetsOnly ? _featureSubServices.Where(subService => subService.ApplyChangesOnTargetMatch) : _featureSubServices;
            // support for pre 10.6 serialized objects
            if (positionChangedEventArgs.IsDeserializing)
            {
                // The last argument false is passed only on this path. The method then returns
                // before any transaction, threshold update, target match, mute refresh or listener
                // notification.
                SortableTypeUtils.ProcessSortableTypes(subServices,
                    subService => subService.ApplyEnvironmentChanges(targetPresetIndex, normalPresetIndexToCopyFrom, useTargetMatchOffsetsOnly, false));
                return;
            }

            EnvironmentName oldEnvironment = positionChangedEventArgs.OldPosition;
            EnvironmentName newEnvironment = positionChangedEventArgs.NewPosition;

            // Ensure all environment subservice updates complete in a single model change.
            using (_modelChangedEventSuppressor.BeginTransaction())
            {
                // Raising mute refresh first for Disabled means listeners see the mute state
                // before the remaining settings are rebuilt.
                if (newEnvironment.Equals(EnvironmentName.Disabled))
                {
                    RefreshMuteStatus?.Invoke(this, EventArgs.Empty);
                }

                // Nested inside the model-change transaction, so serialization work and model
                // events both close as one unit before the post-steps below.
                using (_serializationOrchestrator.BeginSerializationTransaction())
                {
                    bool isEnvironmentChangeToDedicatedMusic = newEnvironment == EnvironmentName.Music;
                    // Thresholds are updated first, so the adjustments and sub-services that
                    // follow work on the new threshold state.
                    UpdateThresholds(targetPresetIndex, newEnvironment.IsNonAcousticEnvironment, isEnvironmentChangeToDedicatedMusic, newEnvironment.IsDisabledEnvironment);

                    // Apply component-driven environment adjustments, if any
                    ApplyComponentDrivenEnvironmentAdjustmentChanges(targetPresetIndex, _componentsWithEnvironmentAdjustmentChanges,
                        isEnvironmentChangeToDedicatedMusic, useTargetMatchOffsetsOnly);

                    // Sub-services run after the initial component adjustments and before any
                    // target match.
                    SortableTypeUtils.ProcessSortableTypes(subServices,
                        subService => subService.ApplyEnvironmentChanges(targetPresetIndex, normalPresetIndexToCopyFrom, useTargetMatchOffsetsOnly));

                    // If we're changing to a non-acoustic environment, ensure the OFM bias factor is reset before Target Match
                    if (newEnvironment.IsNonAcousticEnvironment || isEnvironmentChangeToDedicatedMusic)
                    {
                        // A change to Music always uses the Music formula. Other non-acoustic
                        // environments use the formula configured for this preset.
                        var fittingFormula = isEnvironmentChangeToDedicatedMusic
                            ? FittingFormulaName.Music
                            : _fittingConfigurationFeature.GetFittingFormulaForPreset(targetPresetIndex);
                        // Builds a target for this preset only, at a fixed set of input levels. It
                        // is matched monaurally, so the other ear is not re-matched here.
                        ITarget generatedTarget = _targetGenerationService.GenerateTargetForFittingFormula(fittingFormula, targetPresetIndex, new List<int> { 50, 65, 80, 200 }, CouplerMode.InSitu, LevelUnit.Db50Vsl, InputStimulusType.Soft);

                        // Outside the forced same-position path, this flag is true.
                        // Gain-acclimation state is then snapshotted before the match and restored
                        // when the transaction is disposed, so the match cannot leave it changed.
                        if (maintainGainAcclimationState)
                        {
                            using (BeginStoreGainAcclimationTransaction())
                            {
                                _targetMatchService.MatchResponseToTarget(targetPresetIndex, generatedTarget, TargetMatchPurpose.TargetMatchOnly, TargetMatchContext.Monaural);
                            }
                        }
                        else
                        {
                            _targetMatchService.MatchResponseToTarget(targetPresetIndex, generatedTarget, TargetMatchPurpose.TargetMatchOnly, TargetMatchContext.Monaural);
                        }
                    }

                    // The call below compresses to MECO.
                    if (_presetConfiguration.MobilePresets.Contains(targetPresetIndex))
                    {
                        // Only mobile presets get their compression ratio updated after the target
                        // match.
                        _mecoFeature.FeaturePresets[targetPresetIndex].UpdateCompressionRatio3();
                    }

                    // Final adjustments run after the target match and the compression update, and
                    // they receive the original event args, including old and new positions.
                    ApplyFinalComponentDrivenEnvironmentAdjustmentChanges(targetPresetIndex, _componentsWithEnvironmentAdjustmentChanges,
                        positionChangedEventArgs, useTargetMatchOffsetsOnly);

                    // Feedback potential is managed only when the position actually changed. The
                    // feature's flag decides between managing everything and recalculating
                    // settings that affect gain margin without MFM.
                    if (positionChangedEventArgs.OldPosition != positionChangedEventArgs.NewPosition)
                    {
                        _feedbackPotentialBestFitSubservice?.ManageFeedbackPotentialForPreset(targetPresetIndex,
                            _environmentsFeature.MoveChannelGainsBelowMaxStableGainOnEnvironmentChange
                                ? FeedbackPotentialManagementOperation.ManageAllSettingsAndFeatures
                                : FeedbackPotentialManagementOperation.CalculateGainMarginImpactedSettingsExcludingMfm);
                    }
                }
                if (!newEnvironment.Equals(EnvironmentName.Disabled))
                {
                    RefreshMuteStatus?.Invoke(this, EventArgs.Empty);
                }

                // Listeners are notified whenever Normal is the old or the new environment, even
                // if the index did not move. A forced change whose star-normal index also changes
                // notifies them again in ForceEnvironmentAndApplyOffsetsInternal.
                int starNormalPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();
                if (_starNormalPresetIndexChangedListeners != null &&
                    (newEnvironment.Equals(EnvironmentName.Normal) || oldEnvironment.Equals(EnvironmentName.Normal)))
                {
                    foreach (var starNormalPresetIndexChangedListener in _starNormalPresetIndexChangedListeners)
                    {
                        starNormalPresetIndexChangedListener.OnStarNormalPresetIndexChanged(starNormalPresetIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Public entry point. It never suppresses binaural synchronisation.
        /// </summary>
        public void ForceEnvironmentAndApplyOffsets(
            int presetIndex,
            EnvironmentName environmentName,
            bool useStarNormalPresetAsSource = true,
            bool useTargetMatchOffsetsOnly = false)
        {
            ForceEnvironmentAndApplyOffsetsInternal(presetIndex, environmentName, useStarNormalPresetAsSource, useTargetMatchOffsetsOnly);
        }

        /// <summary>
        /// Sets a preset's environment and reapplies offsets. It handles an unchanged position by
        /// applying changes directly, and notifies star-normal listeners when the index changes.
        /// </summary>
        private void ForceEnvironmentAndApplyOffsetsInternal(
            int presetIndex,
            EnvironmentName environmentName,
            bool useStarNormalPresetAsSource = true,
            bool useTargetMatchOffsetsOnly = false,
            bool skipEnvironmentSync = false)
        {
            // Synchronisation is suppressed only when requested and when the feature preset
            // implements IHasEnvironmentBinauralSyncStatus. The outer finally clears the flag
            // again, even if applying the change throws.
            var syncStatus = skipEnvironmentSync ?
                _environmentsFeature.FeaturePresets[presetIndex] as IHasEnvironmentBinauralSyncStatus :
                null;
            if (syncStatus != null)
            {
                syncStatus.ForceSkipSynchronization = true;
            }

            try
            {
                var environment = _environmentsFeature.FeaturePresets[presetIndex].Environment;
                // When the preset already has this environment, the changes are applied directly
                // with equal old and new positions. That skips adaptation reset and feedback
                // management and does not keep gain-acclimation state.
                if (environment.Position == environmentName)
                {
                    ApplyEnvironmentChanges(presetIndex,
                        new PositionChangedEventArgs<EnvironmentName>(environmentName, environmentName, false), 
                        useStarNormalPresetAsSource, useTargetMatchOffsetsOnly, false);
                    return;
                }

                // Captured before the assignment so that a star-normal index moved by this change
                // can be detected afterwards.
                int oldStarNormalPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();
                // The previous options are saved rather than reset to defaults, so a nested forced
                // change inside a handler restores the outer call's values.
                bool previousUseStarNormalPresetAsSource = _positionChangeUseStarNormalPresetAsSource;
                bool previousUseTargetMatchOffsetsOnly = _positionChangeUseTargetMatchOffsetsOnly;
                _positionChangeUseStarNormalPresetAsSource = useStarNormalPresetAsSource;
                _positionChangeUseTargetMatchOffsetsOnly = useTargetMatchOffsetsOnly;
                try
                {
                    // The PositionChanged handler subscribed in the constructor reads the two
                    // option fields when it fires. They hold this call's options only for the
                    // duration of this assignment.
                    environment.Position = environmentName;
                }
                finally
                {
                    _positionChangeUseStarNormalPresetAsSource = previousUseStarNormalPresetAsSource;
                    _positionChangeUseTargetMatchOffsetsOnly = previousUseTargetMatchOffsetsOnly;
                }
                // Here listeners are notified only when the index actually differs, unlike the
                // check in ApplyEnvironmentChanges.
                int newStarNormalPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();
                if (_starNormalPresetIndexChangedListeners != null && newStarNormalPresetIndex != oldStarNormalPresetIndex)
                {
                    foreach (var starNormalPresetIndexChangedListener in _starNormalPresetIndexChangedListeners)
                    {
                        starNormalPresetIndexChangedListener.OnStarNormalPresetIndexChanged(newStarNormalPresetIndex);
                    }
                }
            }
            finally
            {
                if (syncStatus != null)
                {
                    syncStatus.ForceSkipSynchronization = false;
                }
            }
        }

        /// <summary>
        /// Updates kneepoint thresholds and, where the feature applies, AHL thresholds. AHL is
        /// updated only if the advanced classification feature exists, lists this preset, and its
        /// preset implements IAhlThresholdAccess.
        /// </summary>
        private void UpdateThresholds(int presetIndex, bool isNonAcoustic, bool isMusicMeco, bool isDisabled)
        {
            _thresholdKneepointUpdateService?.UpdateThresholdKneepoints(presetIndex, isNonAcoustic, isMusicMeco, isDisabled);

            if (_advancedEnvironmentClassificationFeature != null &&
                _advancedEnvironmentClassificationFeature.FeaturePresets.PresetIndexes.Contains(presetIndex) &&
                _advancedEnvironmentClassificationFeature.FeaturePresets[presetIndex] is IAhlThresholdAccess ahlAccess)
            {
                ahlAccess.UpdateAhlThresholds();
            }
        }

        /// <summary>
        /// Initial per-component adjustments, called before the sub-services. Only components whose
        /// PresetIndex equals the changed preset take part.
        /// </summary>
        private static void ApplyComponentDrivenEnvironmentAdjustmentChanges(int presetIndex,
            IEnumerable<IHasAdjustmentAffectedByEnvironment> componentsWithEnvironmentAdjustmentChanges, 
            bool isEnvironmentChangeToDedicatedMusic, bool useTargetMatchOffsetsOnly)
        {
            // A null component collection is replaced by an empty sequence, so no adjustment runs.
            foreach (IHasAdjustmentAffectedByEnvironment component in componentsWithEnvironmentAdjustmentChanges?.Where(component => component.PresetIndex == presetIndex) ?? Enumerable.Empty<IHasAdjustmentAffectedByEnvironment>())
            {
                component.ApplyInitialEnvironmentAdjustmentChange(isEnvironmentChangeToDedicatedMusic, useTargetMatchOffsetsOnly);
            }
        }

        /// <summary>
        /// Final per-component adjustments, run after the target match. The filtering and null
        /// handling match the initial pass.
        /// </summary>
        private static void ApplyFinalComponentDrivenEnvironmentAdjustmentChanges(int presetIndex,
            IEnumerable<IHasAdjustmentAffectedByEnvironment> componentsWithEnvironmentAdjustmentChanges,
            PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs, bool useTargetMatchOffsetsOnly)
        {
            foreach (IHasAdjustmentAffectedByEnvironment component in componentsWithEnvironmentAdjustmentChanges?.Where(component => component.PresetIndex == presetIndex) ?? Enumerable.Empty<IHasAdjustmentAffectedByEnvironment>())
            {
                component.ApplyFinalEnvironmentAdjustmentChange(positionChangedEventArgs, useTargetMatchOffsetsOnly);
            }
        }
        /// <summary>
        /// Returns a disposable that puts gain acclimation back to its state at call time. In
        /// automatic mode it deserializes a snapshot taken before the match. In manual mode it
        /// reassigns the saved experience-level position. Without the feature it does nothing.
        /// </summary>
        private IDisposable BeginStoreGainAcclimationTransaction()
        {
            if (_gainAcclimationFeature == null)
                return new DisposableTransaction();

            if (_gainAcclimationFeature.IsInAutomaticMode)
            {
                // The snapshot is taken now, before the caller's target match, and only
                // deserialized through the orchestrator when the returned transaction is disposed.
                ReadOnlyModeledInstrumentValues originalAutoGainAcclimationValues = (_gainAcclimationFeature.AutomaticGainAcclimation as IAutomaticGainAcclimationServiceAccess).SerializeForTargetMatch();
                return new DisposableTransaction(() =>
                    _serializationOrchestrator.Deserialize(originalAutoGainAcclimationValues.ToModeledValues(_electroAcousticModel)));
            }

            // Only the experience-level position is saved and restored in manual mode.
            GainExperience experienceLevel = _gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.Position;
            return new DisposableTransaction(() => _gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.Position = experienceLevel);
        }
    }
}

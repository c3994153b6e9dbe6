/*
 * Runs best fit on hearing-aid presets. ApplyBestFit writes parameter-set defaults, then an
 * optional target match, then every feature sub-service in the order ProcessSortableTypes yields.
 * The public entry points add environment offsets, environment defaults and feedback-potential
 * handling around that core. Each entry point wraps its work in model-changed, serialization and
 * preset-linking suppression transactions, and ApplyBestFit nests its own event and serialization
 * transactions inside them. For binaural fitting the two sides share state only through
 * BinauralSynchronizationKey: a side clears its key when its side context is worked out and stores
 * the sync key when ApplyBestFit finishes, so the side that runs second with the same key finds it
 * on the other side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Environments;
using PRINOZO.VirtualFitting.Services.TargetMatch;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation
{
    public class BestFitService : IBestFitService, IBestFitServiceInternal, IBestFitSideSynchronizer
    {
        #region Private data

        /// <summary>
        /// Feature sub-services run last in ApplyBestFit, each getting either ApplyBestFitSingle or
        /// ApplyBestFitAll depending on the path.
        /// </summary>
        [SubMembersNeedDependencies]
        [FulfillsDependencies]
        [NeedsDependency(Rebindable = true)]
        private readonly IEnumerable<IBestFitSubService> _featureSubServices;

        [NeedsDependency] private readonly IParameterSetBestFitSubService _parameterSetBestFitSubService;

        [NeedsDependency] private readonly ITargetMatchBestFitSubService _targetMatchBestFitSubService;

        [NeedsDependency] private readonly IUserControlsBestFitSubService _userControlsBestFitSubService;

        /// <summary>
        /// Optional; used only during initial fitting, and only after a null check.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IPresetEnabledBestFitSubService _presetEnabledBestFitSubService;

        [NeedsDependency] private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency] private readonly IEnvironmentsService _environmentsService;
        [NeedsDependency] private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;
        [NeedsDependency] private readonly ISerializationTransactionFactory _serializationTransactionFactory;
        [NeedsDependency] private readonly IPatientInformationFeature _patientInformationFeature;
        [NeedsDependency] private readonly IHearingAidConfiguration _hearingAidConfiguration;
        [NeedsDependency] private readonly IPresetConfiguration _presetConfiguration;
        [NeedsDependency] private readonly IPresetEnabledFeature _presetEnabledFeature;
        [NeedsDependency] private readonly IPresetLinkingFeature _presetLinkingFeature;
        [NeedsDependency] private readonly IPresetLinkingSuppression _presetLinkingSuppression;
        [NeedsDependency] private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        /// <summary>
        /// Optional; every call goes through ?., so when it is absent the feedback-potential step
        /// is simply skipped.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IFeedbackPotentialBestFitSubService _feedbackPotentialBestFitSubService;

        /// <summary>
        /// The other ear's synchronizer; its BinauralSynchronizationKey decides whether this side
        /// runs as the binaural first or second side.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IBestFitSideSynchronizer _otherSideBestFitSideSynchronizer;

        #endregion

        /// <summary>
        /// Fits one preset with ApplyBestFit on the single path, then applies that preset's
        /// environment offsets and manages its feedback potential. The stream-boost step runs only
        /// after all three transactions are disposed.
        /// </summary>
        public void ApplyBestFitAndEnvironmentSingle(int presetIndex, ITarget target, TargetMatchContext targetMatchContext, bool skipMemoryOffset, BestFitPreferences preferences = null, Guid? binauralSyncKey = null)
        {
            using (_modelChangedEventSuppressor.BeginTransaction())
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction())
            {
                var environmentsFeaturePreset = _environmentsFeature.FeaturePresets[presetIndex];
                ApplyBestFit(presetIndex, target, targetMatchContext, false, preferences, binauralSyncKey);

                // Example: a preset in Music with skipMemoryOffset false gets
                // ForceEnvironmentAndApplyOffsets(presetIndex, Music, false, false); a preset in
                // Normal, or any preset with skipMemoryOffset true, keeps only the best-fit
                // result.
                if (environmentsFeaturePreset.Environment.Position != EnvironmentName.Normal && !skipMemoryOffset)
                {
                    _environmentsService.ForceEnvironmentAndApplyOffsets(presetIndex, environmentsFeaturePreset.Environment.Position, false, false);
                }
                _feedbackPotentialBestFitSubService?.ManageFeedbackPotentialForPreset(presetIndex, preferences);
            }

            ApplyFirstTargetMatchToStreamBoostMemoryIfNecessary(presetIndex, _environmentsFeature, _environmentsService, _fittingConfigurationFeature, _presetConfiguration);
        }

        /// <summary>
        /// Passes skipMemoryOffset false, so a preset outside Normal always gets its environment
        /// offsets.
        /// </summary>
        public void ApplyBestFitAndEnvironmentSingle(int presetIndex, ITarget target, TargetMatchContext targetMatchContext, BestFitPreferences preferences = null, Guid? binauralSyncKey = null)
        {
            ApplyBestFitAndEnvironmentSingle(presetIndex, target, targetMatchContext, false, preferences, binauralSyncKey);
        }

        /// <summary>
        /// Initial fitting: best fit runs on preset index 0, followed by user controls, the
        /// streaming target match, default environments, the optional preset-enabled rules and
        /// feedback potential for each environments preset.
        /// </summary>
        public void ApplyBestFitAndInitializeEnvironmentsToDefaults(ITarget target, TargetMatchContext targetMatchContext, BestFitPreferences preferences = null, PatientAgeGroup? patientAgeGroup = null, Guid? binauralSyncKey = null)
        {
            using (_modelChangedEventSuppressor.BeginTransaction())
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction())
            {
                // Worked out once and shared by ApplyBestFit, InitializeEnvironmentsToDefaults and
                // the preset-enabled sub-service, so it stays known after ApplyBestFit has stored
                // this side's key.
                var context = GetSideContextStart(targetMatchContext, binauralSyncKey);

                ApplyBestFit(0, target, targetMatchContext, false, preferences, binauralSyncKey, patientAgeGroup, context);
                _userControlsBestFitSubService.OverrideDefaultUserControlsOnInitialFittingForSomeCatalogs();
                _targetMatchBestFitSubService.ApplyStreamingTargetMatch(target, targetMatchContext, binauralSyncKey);
                _environmentsService.InitializeEnvironmentsToDefaults(patientAgeGroup, context != BestFitSideContext.BinauralSecondSide);
                // Runs only when an age group was passed in and the optional sub-service exists;
                // it targets the star-normal preset, not preset 0.
                if (patientAgeGroup.HasValue && _presetEnabledBestFitSubService != null)
                {
                    int starNormalIndex = _environmentsFeature.GetStarNormalPresetIndex();
                    _presetEnabledBestFitSubService.ApplyBestFitSingle(starNormalIndex, target, patientAgeGroup.Value, context, preferences);
                }
                var allEnabledFittingPresetIndexes = _environmentsFeature.FeaturePresets.Select(x => x.PresetIndex);
                foreach (var presetIndex in allEnabledFittingPresetIndexes)
                {
                    _feedbackPotentialBestFitSubService?.ManageFeedbackPotentialForPreset(presetIndex, preferences);
                }
            }
        }

        /// <summary>
        /// Best Fit All fits the star-normal preset with isBestFitAll true. It then forces each
        /// other environments preset into its own environment with offsets and manages feedback
        /// potential preset by preset.
        /// </summary>
        public void ApplyBestFitAndEnvironmentsAll(ITarget target, TargetMatchContext targetMatchContext, BestFitPreferences preferences = null, Guid? binauralSyncKey = null)
        {
            using (_modelChangedEventSuppressor.BeginTransaction())
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction())
            {
                int starNormalIndex = _environmentsFeature.GetStarNormalPresetIndex();

                ApplyBestFit(starNormalIndex, target, targetMatchContext, true, preferences, binauralSyncKey);
                _feedbackPotentialBestFitSubService?.ManageFeedbackPotentialForPreset(starNormalIndex, preferences);

                // ToList fixes the preset list before ForceEnvironmentAndApplyOffsets runs on any
                // of them.
                foreach (var environmentFeaturePreset in _environmentsFeature.FeaturePresets.Where(p => p.PresetIndex != starNormalIndex).ToList())
                {
                    _environmentsService.ForceEnvironmentAndApplyOffsets(environmentFeaturePreset.PresetIndex, environmentFeaturePreset.Environment.Position, true, false);
                    _feedbackPotentialBestFitSubService?.ManageFeedbackPotentialForPreset(environmentFeaturePreset.PresetIndex, preferences);
                } 
            }
        }

        /// <summary>
        /// The parameter set is written first; target match and sub-services run after it, and the
        /// sync key is stored last so the other side sees it only once this side is done.
        /// Hearing-protection devices return right after the parameter set: there is no target
        /// match and no sub-services, and the key stays null, as GetSideContextStart left it.
        /// </summary>
        private void ApplyBestFit(int presetIndex, ITarget target, TargetMatchContext targetMatchContext, bool isBestFitAll, BestFitPreferences preferences = null, Guid? binauralSyncKey = null, PatientAgeGroup? requestedPatientAgeGroup = null, BestFitSideContext? bestFitSideContext = null)
        {
            using (_modelChangedEventSuppressor.BeginTransaction())
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            {
                // A context passed in by the caller wins; otherwise it is derived here, which also
                // clears this side's sync key.
                var context = bestFitSideContext ?? GetSideContextStart(targetMatchContext, binauralSyncKey);
                _parameterSetBestFitSubService.ApplyBestFit(presetIndex, target);

                if (_hearingAidConfiguration.IsHearingProtection)
                {
                    return;
                }

                if (!SkipTargetMatch(presetIndex, targetMatchContext))
                {
                    _targetMatchBestFitSubService.ApplyBestFit(presetIndex, target, targetMatchContext, binauralSyncKey);
                }

                // An explicit age group overrides the one stored in patient information.
                PatientAgeGroup patientAgeGroup = requestedPatientAgeGroup ?? _patientInformationFeature.PatientAgeGroup;
                if (isBestFitAll)
                {
                    // In Best Fit All, we need to take the Environmment preset that best fit has run a second time for into account.
                    var affectedPresetsIndexes = _presetConfiguration.FittingPresets.Where(p => p != presetIndex).ToList();
                    // Example: FittingPresets {0, 1, 2, 3} with presetIndex 0 give affected
                    // presets [1, 2, 3]. Sub-services that don't override ApplyBestFitAll just run
                    // ApplyBestFitSingle on preset 0. The streaming target match runs only on this
                    // path.
                    _featureSubServices.ProcessSortableTypes(subService => subService.ApplyBestFitAll(presetIndex, affectedPresetsIndexes, target, patientAgeGroup, context, preferences));
                    _targetMatchBestFitSubService.ApplyStreamingTargetMatch(target, targetMatchContext, binauralSyncKey);
                }
                else
                {
                    _featureSubServices.ProcessSortableTypes(subService => subService.ApplyBestFitSingle(presetIndex, target, patientAgeGroup, context, preferences));
                }
                SetSynchronizationDataAtEnd(binauralSyncKey);
            }
        }

        /// <summary>
        /// Music always skips target match, a non-acoustic environment skips it unless the context
        /// is FirstFitting, and any other environment runs it.
        /// </summary>
        private bool SkipTargetMatch(int presetIndex, TargetMatchContext targetMatchContext)
        {
            var environmentName = _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
            return (environmentName.IsNonAcousticEnvironment && targetMatchContext != TargetMatchContext.FirstFitting)
                 || environmentName == EnvironmentName.Music;
        }

        /// <summary>
        /// Static, with every feature passed in, so it can run without an instance. Example: the
        /// flag is false, star-normal is 0 and AutoStreamingPresets is {5}, with preset 5 in
        /// Streaming. A call for 0 forces Streaming offsets on preset 5 and sets the flag, so later
        /// calls for 0 force nothing. If the first call is for 5, the flag is set at once and the
        /// forcing never happens. A null flag blocks the forcing, but a call for an auto-streaming
        /// preset still sets it true.
        /// </summary>
        public static void ApplyFirstTargetMatchToStreamBoostMemoryIfNecessary(int presetIndex, IEnvironmentsFeature environmentsFeature, IEnvironmentsService environmentsService, IFittingConfigurationFeature fittingConfigurationFeature, IPresetConfiguration presetConfiguration, TargetMatchPurpose targetMatchPurpose = TargetMatchPurpose.TargetMatchOnly)
        {
            int starNormalPresetIndex = environmentsFeature.GetStarNormalPresetIndex();

            if (presetIndex == starNormalPresetIndex)
            {
                if (fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix != null)
                {
                    if (!fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix.Value && targetMatchPurpose == TargetMatchPurpose.TargetMatchOnly)
                    {
                        foreach (int streamingBoostPresetIndex in presetConfiguration.AutoStreamingPresets)
                        {
                            if (environmentsFeature.FeaturePresets[streamingBoostPresetIndex].Environment.Position == EnvironmentName.Streaming)
                            {
                                environmentsService.ForceEnvironmentAndApplyOffsets(streamingBoostPresetIndex, EnvironmentName.Streaming, true, false);
                            }
                        }
                        fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix = true;
                    }
                }
            }

            // Streaming Target Match should be applied to StreamBoost
            if (presetConfiguration.AutoStreamingPresets.Contains(presetIndex))
            {
                fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix = true;
            }
        }

        /// <summary>
        /// The first matching check decides the result. A non-fitting preset gives false. An
        /// input-referred speech-playback preset that is not also fitting, auto-streaming or mobile
        /// gives true, even if it is disabled, because that check comes before the enabled check. A
        /// disabled preset gives false. At most one linked preset gives true, an unlinked preset
        /// gives true, and a preset linked with others gives false.
        /// </summary>
        public bool CanExecuteBestFit(int presetIndex)
        {
            if (!_presetConfiguration.FittingPresets.Contains(presetIndex))
            {
                // Don't apply for non-fitting presets.
                return false;
            }

            if (_presetConfiguration[presetIndex].IsInputReferredSpeechPlayback
                && !(_presetConfiguration[presetIndex].IsFitting
                     || _presetConfiguration[presetIndex].IsAutoStreaming
                     || _presetConfiguration[presetIndex].IsMobile))
            {
                // Input referred speech playback does not have any settings to best fit, and should be perf-optimized to skip best fit.
                return true;
            }

            if (_presetEnabledFeature.FeaturePresets.PresetIndexes.Contains(presetIndex) && !_presetEnabledFeature.FeaturePresets[presetIndex].IsPresetEnabled.Position)
            {
                // Don't the best fit rules are a no-op for disabled presets so lets not make them.
                return false;
            }

            if (_presetLinkingFeature.GetLinkedPresetIndexes().Count <= 1)
            {
                // If there is at most 1 preset linked, there is nothing to unlink from and thus the best fits don't need to run.
                return true;
            }

            if (!_presetLinkingFeature.GetLinkedPresetIndexes().Contains(presetIndex))
            {
                // If this preset is unlinked, no special steps need to be taken prior to the first best fit since other presets will not be affected.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Read by the other side's GetSideContextStart; it is cleared whenever a side context is
        /// derived and holds the run's key after ApplyBestFit completes.
        /// </summary>
        public Guid? BinauralSynchronizationKey { get; private set; }

        /// <summary>
        /// Example: left starts with key K while right's key is null, so left is the first side and
        /// stores K at its end. Right then starts with K, finds K on the left and becomes the
        /// second side. A context other than StartFitting, or no key, gives Monaural.
        /// </summary>
        private BestFitSideContext GetSideContextStart(TargetMatchContext context, Guid? binauralSyncKey)
        {
            if (context != TargetMatchContext.StartFitting || !binauralSyncKey.HasValue)
            {
                BinauralSynchronizationKey = null;
                return BestFitSideContext.Monaural;
            }

            BinauralSynchronizationKey = null;
            if (_otherSideBestFitSideSynchronizer.BinauralSynchronizationKey == binauralSyncKey)
            {
                //Second side always runs after first side so it should know what to do!
                return BestFitSideContext.BinauralSecondSide;
            }

            //First side should always know who the second side is
            return BestFitSideContext.BinauralFirstSide;

        }

        /// <summary>
        /// Whichever branch runs, the final assignment leaves the key equal to binuralGuid, or null
        /// when none was given.
        /// </summary>
        private void SetSynchronizationDataAtEnd(Guid? binuralGuid)
        {
            if (!binuralGuid.HasValue)
            {
                BinauralSynchronizationKey = null;
            }

            if(_otherSideBestFitSideSynchronizer?.BinauralSynchronizationKey == binuralGuid)
            {
                BinauralSynchronizationKey = null;
            }

            BinauralSynchronizationKey = binuralGuid;
        }
    }
}

/*
 * Holds the LE Audio accessory adjustments of one hearing-aid side and wires rules between them
 * once the component framework has resolved dependencies. The constructor only stores adjustments,
 * list sizes and parameter identifier lists. The monaural resolution step links the favorite
 * button action to adaptive tuning, the fourth environment preset and the tinnitus stimulus modes,
 * and makes the streaming microphone levels react to acoustic option changes. The binaural step
 * then mirrors the equalizer, microphone reduction and favorite button adjustments from the other
 * side and keeps the returned handles so OnBinauralDisconnectReferences can dispose them. Rules
 * created in the monaural step are reused by the binaural one, so if it has not run first the
 * other side's acoustic options are never attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio.Rules;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace PRINOZO.VirtualFitting.Features.Accessories.LEAudio
{
    /// <summary>
    /// Implements both the monaural and the binaural dependency listener, so the framework calls
    /// two separate OnDependenciesResolved methods on the same instance.
    /// </summary>
    public class AccessoriesLEAudioFeature : IAccessoriesLEAudioFeature, ILEAudioDeviceServiceAccess, IDependencyResolutionListener, IBinauralDependencyResolutionListener
    {
        /// <summary>
        /// Optional features injected by the framework; each may stay null, and the rule setup
        /// checks them before use, except _adaptiveTuningFeature, which is passed as is to its
        /// rule.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency(Required = false)]
        private readonly ITinnitusFeature _tinnitusFeature;
        [NeedsDependency(Required = false)]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        [NeedsDependency(Required = false)]
        private readonly IAdaptiveTuningFeature _adaptiveTuningFeature;
        

        /// <summary>
        /// The same feature on the other side; still reached with null-conditional access
        /// throughout, so a missing partner just skips every mirror rule.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IAccessoriesLEAudioFeature _otherSide;

        /// <summary>
        /// Optional other-side tinnitus feature, used to extend the shared tinnitus rule during
        /// binaural resolution.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly ITinnitusFeature _otherSideTinnitusFeature;

        /// <summary>
        /// Optional other-side acoustic options, attached to the microphone level rule during
        /// binaural resolution and detached again on disconnect.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IAcousticOptionsFeature _otherSideAcousticOptionsFeature;

        /// <summary>
        /// Handles returned by DependsOn for every link to the other side; disposing them removes
        /// those links, so only binaural links belong here.
        /// </summary>
        private readonly IList<IDisposable> _binauralAdjustmentDependencies = new List<IDisposable>();
        /// <summary>
        /// Fallback action given to both favorite button rules when they are created.
        /// </summary>
        private readonly FavoriteButtonAction _defaultFavoriteButtonAction;

        /// <summary>
        /// Rules kept in fields because the binaural step and the disconnect step must reach the
        /// same instances the monaural step created; each stays null until created.
        /// </summary>
        private FavoriteButtonActionDependsOnTinnitusRule _favoriteButtonActionDependsOnTinnitusRule;
        private LEAudioAidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule _aidMicrophoneLevelDependsOnAcousticOptionsRule;
        private LEAudioFavoriteButtonActionDependsOnProgramFourEnvironmentRule _favoriteButtonActionDependsOnProgramFourEnvironmentRule;


	    /// <summary>
	    /// Any adjustment may be null, meaning that setting is absent for this device; every later
	    /// rule setup checks for null before linking.
	    /// </summary>
	    public AccessoriesLEAudioFeature(IAdjustment<AccessoryEqualizerPosition> zenrovioUnicastEqualizerAdjustment,
                                     IAdjustment<AccessoryEqualizerPosition> broadcastEqualizerAdjustment,
                                     IAdjustment<AccessoryEqualizerPosition> tvStreamerEqualizerAdjustment,
                                     IAdjustment<AccessoryEqualizerPosition> phoneStreamingEqualizerAdjustment,
                                     IAdjustment<AccessoryEqualizerPosition> otherEqualizerAdjustment,
                                     IAdjustment<MicrophoneLevel> zenrovioUnicastMicReductionAdjustment,
                                     IAdjustment<MicrophoneLevel> broadcastMicReductionAdjustment,
                                     IAdjustment<MicrophoneLevel> otherMicReductionAdjustment, 
                                     IAdjustment<MicrophoneLevel> sleepMonitorMicReductionAdjustment,
	                                 IAdjustment<FavoriteButtonAction> favoriteButtonActionAdjustment,
                                     IAdjustment<BroadcastAutoStartStopPosition> broadcastAutoStartStopAdjustment,
                                     FavoriteButtonAction defaultFavoriteButtonAction,
                                     int bondedDeviceListSize,
                                     IList<ParameterIdentifier> bondedDeviceParameterIdentifiers,
                                     int broadcastDeviceListSize,
                                     IList<ParameterIdentifier> broadcastDeviceParameterIdentifiers,
                                     Logger logger)
        {
            // Only the default action is checked here; the other arguments are stored without
            // checks.
            _defaultFavoriteButtonAction = defaultFavoriteButtonAction.ThrowIfNull(nameof(defaultFavoriteButtonAction));
            ZenrovioUnicastEqualizerAdjustment = zenrovioUnicastEqualizerAdjustment;
            BroadcastEqualizerAdjustment = broadcastEqualizerAdjustment;
            TVStreamerEqualizerAdjustment = tvStreamerEqualizerAdjustment;
            PhoneStreamingEqualizerAdjustment = phoneStreamingEqualizerAdjustment;
            OtherEqualizerAdjustment = otherEqualizerAdjustment;
            ZenrovioUnicastMicrophoneAttenuationLevelAdjustment = zenrovioUnicastMicReductionAdjustment;
            BroadcastMicrophoneAttenuationLevelAdjustment = broadcastMicReductionAdjustment;
            OtherMicrophoneAttenuationLevelAdjustment = otherMicReductionAdjustment;
            SleepMonitorMicReductionAdjustment = sleepMonitorMicReductionAdjustment;
            FavoriteButtonActionAdjustment = favoriteButtonActionAdjustment;
            BroadcastAutoStartStopAdjustment = broadcastAutoStartStopAdjustment;
            BondedDeviceListSize = bondedDeviceListSize;
            BroadcastDeviceListSize = broadcastDeviceListSize;
            // Stored as read-only views, so callers of the properties cannot change the identifier
            // lists.
            BondedDeviceParameterIdentifiers = bondedDeviceParameterIdentifiers.AsReadOnlyList();
            BroadcastDeviceParameterIdentifiers = broadcastDeviceParameterIdentifiers.AsReadOnlyList();
            // The logger is only bound to a category and not kept in a field.
            logger.BindCategory(nameof(AccessoriesLEAudioFeature));
        }

		public IAdjustment<AccessoryEqualizerPosition> ZenrovioUnicastEqualizerAdjustment { get; }
        public IAdjustment<MicrophoneLevel> ZenrovioUnicastMicrophoneAttenuationLevelAdjustment { get; }
        public IAdjustment<AccessoryEqualizerPosition> BroadcastEqualizerAdjustment { get; }
        public IAdjustment<AccessoryEqualizerPosition> TVStreamerEqualizerAdjustment { get; }
        public IAdjustment<AccessoryEqualizerPosition> PhoneStreamingEqualizerAdjustment { get; }
        public IAdjustment<MicrophoneLevel> BroadcastMicrophoneAttenuationLevelAdjustment { get; }
        public IAdjustment<BroadcastAutoStartStopPosition> BroadcastAutoStartStopAdjustment { get; }
        public IAdjustment<AccessoryEqualizerPosition> OtherEqualizerAdjustment { get; private set; }
        public IAdjustment<MicrophoneLevel> OtherMicrophoneAttenuationLevelAdjustment { get; }
        public IAdjustment<FavoriteButtonAction> FavoriteButtonActionAdjustment { get; }
        public int BondedDeviceListSize { get; }
        public int BroadcastDeviceListSize { get; }
        public IReadOnlyList<ParameterIdentifier> BondedDeviceParameterIdentifiers { get; }
        public IReadOnlyList<ParameterIdentifier> BroadcastDeviceParameterIdentifiers { get; }
        public IAdjustment<MicrophoneLevel> SleepMonitorMicReductionAdjustment { get; }

        /// <summary>
        /// Monaural resolution: connects this side's adjustments to features on the same side; runs
        /// before the binaural step is expected to reuse the rules built here.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (FavoriteButtonActionAdjustment != null)
            {
                // Applied once at resolution time; no handle is kept, so it is not undone on
                // binaural disconnect.
                FavoriteButtonActionAdaptiveTuningEnabledDependsOnAdaptiveTuningAvailabilityRule.Apply(FavoriteButtonActionAdjustment, _adaptiveTuningFeature);

                // The rule is created even when no fourth preset exists, so the field is set
                // whenever the favorite button adjustment is present.
                _favoriteButtonActionDependsOnProgramFourEnvironmentRule = new LEAudioFavoriteButtonActionDependsOnProgramFourEnvironmentRule(_defaultFavoriteButtonAction);
                // PresetIndex 3 is the fourth preset in zero-based numbering; for presets indexed
                // 0 to 3 the one at 3 is taken, and with no environments feature or no such preset
                // the result is null and no link is made.
                var programFourEnvironmentAdjustment = _environmentsFeature?.FeaturePresets.FirstOrDefault(x => x.PresetIndex == 3)?.Environment;
                if (programFourEnvironmentAdjustment != null)
                {
                    FavoriteButtonActionAdjustment?.DependsOn(programFourEnvironmentAdjustment, _favoriteButtonActionDependsOnProgramFourEnvironmentRule);
                }
            }

            if (_tinnitusFeature != null && FavoriteButtonActionAdjustment != null)
            {
                // The query is deferred, so the rule constructor and the loop below each enumerate
                // FeaturePresets again.
                var tinnitusStimulusModeAdjustments = _tinnitusFeature.FeaturePresets.Select(x => x.TinnitusStimulusMode);

                // One rule instance serves all stimulus mode adjustments, so whichever preset
                // changes, the same rule is applied to the favorite button action.
                _favoriteButtonActionDependsOnTinnitusRule = new FavoriteButtonActionDependsOnTinnitusRule(tinnitusStimulusModeAdjustments, _defaultFavoriteButtonAction);

                foreach (var tinnitusAdjustment in tinnitusStimulusModeAdjustments)
                {
                    // Presets without a stimulus mode adjustment are skipped.
                    if (tinnitusAdjustment != null)
                    {
                        // These same-side links are not added to _binauralAdjustmentDependencies,
                        // so disconnect leaves them in place.
                        FavoriteButtonActionAdjustment?.DependsOn(tinnitusAdjustment, _favoriteButtonActionDependsOnTinnitusRule);
                    }
                }
            }

            // The rule needs all three streaming microphone levels and the acoustic options
            // feature; if any is missing no rule is made, and later steps that test the field for
            // null do nothing.
            if (BroadcastMicrophoneAttenuationLevelAdjustment != null
                && ZenrovioUnicastMicrophoneAttenuationLevelAdjustment != null
                && OtherMicrophoneAttenuationLevelAdjustment != null 
                && _acousticOptionsFeature != null)
            {
                _aidMicrophoneLevelDependsOnAcousticOptionsRule = new LEAudioAidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule(BroadcastMicrophoneAttenuationLevelAdjustment,
                    ZenrovioUnicastMicrophoneAttenuationLevelAdjustment,
                    OtherMicrophoneAttenuationLevelAdjustment,
                    _acousticOptionsFeature);
                // Each vent position change re-applies the rule with that change's event
                // arguments.
                _acousticOptionsFeature.ModelingVent.PositionChanged += (sender, args) => _aidMicrophoneLevelDependsOnAcousticOptionsRule.Apply(args);
                // The earbud adjustment is optional, so its change event is only subscribed when
                // present.
                if (_acousticOptionsFeature.Earbud != null)
                {
                    _acousticOptionsFeature.Earbud.PositionChanged += (sender, args) => _aidMicrophoneLevelDependsOnAcousticOptionsRule.Apply(args);
                }
            }
        }

        /// <summary>
        /// Binaural resolution: links this side to the other side's adjustments and extends the
        /// rules from the monaural step with other-side inputs.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            // Mirror rules are created first, before the tinnitus and acoustic option links below.
            CreateRulesToKeepBothSideAdjustmentValuesInSync();

            if (_otherSideTinnitusFeature != null && FavoriteButtonActionAdjustment != null)
            {
                // If the monaural step made no rule (for example no tinnitus feature on this
                // side), a rule with no own-side adjustments is created so the other side's modes
                // can still drive the favorite button.
                if (_favoriteButtonActionDependsOnTinnitusRule == null)
                {
                    _favoriteButtonActionDependsOnTinnitusRule = new FavoriteButtonActionDependsOnTinnitusRule(Enumerable.Empty<IAdjustment<TinnitusStimulusMode>>(), _defaultFavoriteButtonAction);
                }

                var otherSideTinnitusStimulusModeAdjustments = _otherSideTinnitusFeature.FeaturePresets.Select(x => x.TinnitusStimulusMode);
                // The rule is told about the other side's modes before the links are made, so it
                // knows them by the time it is applied through those links.
                _favoriteButtonActionDependsOnTinnitusRule.AddOtherSideTinnitusAdjustments(otherSideTinnitusStimulusModeAdjustments);

                foreach (var otherSideTinnitusAdjustment in otherSideTinnitusStimulusModeAdjustments)
                {
                    if (otherSideTinnitusAdjustment != null)
                    {
                        // Kept in the binaural list, unlike the same-side tinnitus links, so
                        // disconnect removes only these.
                        _binauralAdjustmentDependencies.Add(
                            FavoriteButtonActionAdjustment?.DependsOn(otherSideTinnitusAdjustment, _favoriteButtonActionDependsOnTinnitusRule));
                    }
                }
            }

            // Only attached when the monaural step built the rule; otherwise the other side's
            // acoustic options go unused.
            if (_otherSideAcousticOptionsFeature != null && _aidMicrophoneLevelDependsOnAcousticOptionsRule != null)
            {
                _aidMicrophoneLevelDependsOnAcousticOptionsRule.AcousticOptionsFeatureOtherSide = _otherSideAcousticOptionsFeature;
            }
        }

        /// <summary>
        /// Runs the equalizer and microphone mirror setup, then mirrors the favorite button action.
        /// </summary>
        private void CreateRulesToKeepBothSideAdjustmentValuesInSync()
        {
            CreateRulesToKeepEqualizerAdjustmentsInSync();
            CreateRulesToKeepMicReductionAdjustmentsInSync();

            if (FavoriteButtonActionAdjustment != null &&
                _otherSide?.FavoriteButtonActionAdjustment != null)
            {
                // Only this side's adjustment is made dependent on the other side's here; this
                // method creates no link in the opposite direction.
                _binauralAdjustmentDependencies.Add(
                    FavoriteButtonActionAdjustment?.DependsOn(_otherSide.FavoriteButtonActionAdjustment,
                        MirrorPositionRule<FavoriteButtonAction>.Common
                            .IgnoreWhenDeserializing()
                            .IgnoreWhenAffectedAdjustmentDisabled()));
            }
        }

        /// <summary>
        /// Each of the five equalizer adjustments is mirrored only when both sides have it; for
        /// example, if this side has no TV streamer equalizer, no link is made for it even when the
        /// other side has one.
        /// </summary>
        private void CreateRulesToKeepEqualizerAdjustmentsInSync()
        {
            if (ZenrovioUnicastEqualizerAdjustment != null)
            {
                if (_otherSide?.ZenrovioUnicastEqualizerAdjustment != null)
                {
                    // Every mirror uses the Common rule with IgnoreWhenDeserializing and
                    // IgnoreWhenAffectedAdjustmentDisabled, and the returned handle goes into the
                    // binaural list.
                    _binauralAdjustmentDependencies.Add(
                        ZenrovioUnicastEqualizerAdjustment?.DependsOn(_otherSide.ZenrovioUnicastEqualizerAdjustment,
                            MirrorPositionRule<AccessoryEqualizerPosition>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }

            if (BroadcastEqualizerAdjustment != null)
            {
                if (_otherSide?.BroadcastEqualizerAdjustment != null)
                {
                    _binauralAdjustmentDependencies.Add(
                        BroadcastEqualizerAdjustment?.DependsOn(_otherSide.BroadcastEqualizerAdjustment,
                            MirrorPositionRule<AccessoryEqualizerPosition>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }

            if (TVStreamerEqualizerAdjustment != null)
            {
                if (_otherSide?.TVStreamerEqualizerAdjustment != null)
                {
                    _binauralAdjustmentDependencies.Add(
                        TVStreamerEqualizerAdjustment?.DependsOn(_otherSide.TVStreamerEqualizerAdjustment,
                            MirrorPositionRule<AccessoryEqualizerPosition>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }

            if (PhoneStreamingEqualizerAdjustment != null)
            {
                if (_otherSide?.PhoneStreamingEqualizerAdjustment != null)
                {
                    _binauralAdjustmentDependencies.Add(
                        PhoneStreamingEqualizerAdjustment?.DependsOn(_otherSide.PhoneStreamingEqualizerAdjustment,
                            MirrorPositionRule<AccessoryEqualizerPosition>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }

            if (OtherEqualizerAdjustment != null)
            {
                if (_otherSide?.OtherEqualizerAdjustment != null)
                {
                    _binauralAdjustmentDependencies.Add(
                        OtherEqualizerAdjustment?.DependsOn(_otherSide.OtherEqualizerAdjustment,
                            MirrorPositionRule<AccessoryEqualizerPosition>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }
        }

        /// <summary>
        /// Same pattern as the equalizers for the four microphone reduction adjustments, including
        /// the sleep monitor one.
        /// </summary>
        private void CreateRulesToKeepMicReductionAdjustmentsInSync()
        {
            if (BroadcastMicrophoneAttenuationLevelAdjustment != null)
            {
                if (_otherSide?.BroadcastMicrophoneAttenuationLevelAdjustment != null)
                {
                    _binauralAdjustmentDependencies.Add(
                        BroadcastMicrophoneAttenuationLevelAdjustment.DependsOn(_otherSide.BroadcastMicrophoneAttenuationLevelAdjustment,
                            MirrorPositionRule<MicrophoneLevel>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }

            if (ZenrovioUnicastMicrophoneAttenuationLevelAdjustment != null)
            {
                if (_otherSide?.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment != null)
                {
                    _binauralAdjustmentDependencies.Add(
                        ZenrovioUnicastMicrophoneAttenuationLevelAdjustment.DependsOn(_otherSide.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment,
                            MirrorPositionRule<MicrophoneLevel>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }

            if (OtherMicrophoneAttenuationLevelAdjustment != null)
            {
                if (_otherSide?.OtherMicrophoneAttenuationLevelAdjustment != null)
                {
                    _binauralAdjustmentDependencies.Add(
                        OtherMicrophoneAttenuationLevelAdjustment.DependsOn(_otherSide.OtherMicrophoneAttenuationLevelAdjustment,
                            MirrorPositionRule<MicrophoneLevel>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }

            if (SleepMonitorMicReductionAdjustment != null)
            {
                if (_otherSide?.SleepMonitorMicReductionAdjustment != null)
                {
                    _binauralAdjustmentDependencies.Add(
                        SleepMonitorMicReductionAdjustment.DependsOn(_otherSide.SleepMonitorMicReductionAdjustment,
                            MirrorPositionRule<MicrophoneLevel>.Common
                                .IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }
        }

        /// <summary>
        /// Undoes the binaural step: removes cross-side links and clears other-side references held
        /// by the rules, leaving same-side links intact.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            foreach (IDisposable dependency in _binauralAdjustmentDependencies)
            {
                dependency.Dispose();
            }

            // Cleared so a later binaural resolution starts from an empty list and old handles are
            // not disposed a second time.
            _binauralAdjustmentDependencies.Clear();

            if (_aidMicrophoneLevelDependsOnAcousticOptionsRule != null)
            {
                // Detaches the other side's acoustic options from the rule.
                _aidMicrophoneLevelDependsOnAcousticOptionsRule.AcousticOptionsFeatureOtherSide = null;
            }

            if (_favoriteButtonActionDependsOnTinnitusRule != null)
            {
                // Passes null to the tinnitus rule in place of the other side's adjustments.
                _favoriteButtonActionDependsOnTinnitusRule.AddOtherSideTinnitusAdjustments(null);
            }
        }

        /// <summary>
        /// Resets the settings these rules govern to their best-fit state: microphone levels as for
        /// a large vent, and the sleep monitor reduction switched off.
        /// </summary>
        public void ApplyBestFitRules()
        {
            if (_aidMicrophoneLevelDependsOnAcousticOptionsRule != null)
            {
                // Synthetic event arguments with Large as both old and new position, so the rule
                // runs as if the vent had been set to Large without any adjustment changing.
                var args = new PositionChangedEventArgs<ModelingVent>(ModelingVent.Large, ModelingVent.Large);
                _aidMicrophoneLevelDependsOnAcousticOptionsRule.Apply(args);
            }

            if (SleepMonitorMicReductionAdjustment != null)
            {
                // Set directly rather than through a rule; through the mirror link the other side
                // may follow this change.
                SleepMonitorMicReductionAdjustment.Position = MicrophoneLevel.Off;
            }
        }
    }
}

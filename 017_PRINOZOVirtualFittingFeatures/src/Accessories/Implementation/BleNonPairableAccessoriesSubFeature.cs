/*
 * Builds optional adjustments for a favorite button action and three microphone levels from the
 * position maps it is given, then ties them to other features through rules once dependencies are
 * resolved. The public OnDependenciesResolved links the local adjustments to the memory-four
 * environment, tinnitus stimulus modes and acoustic options. The binaural OnDependenciesResolved
 * then adds the other side's tinnitus adjustments, mirrors positions from the other side and keeps
 * each link it makes. OnBinauralDisconnectReferences disposes those links and clears the
 * other-side references. The two rule fields are shared across these methods, so the local
 * resolution has to run before the binaural one for the acoustic-options rule to receive the other
 * side's feature.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using System;
using System.Collections.Generic;
using System.Linq;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation
{
    /// <summary>
    /// Takes part in both local and binaural dependency resolution; the binaural listener method is
    /// implemented explicitly so it stays separate from the public local one.
    /// </summary>
    public class BleNonPairableAccessoriesSubFeature : IBleNonPairableAccessoriesSubFeature, IBinauralDependencyResolutionListener, IDependencyResolutionListener, IBleNonPairableAccessoriesSubFeatureInternal
    {
        /// <summary>
        /// Optional dependencies stay null when the feature is absent, and every use of them is
        /// guarded.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly ITinnitusFeature? _tinnitusFeature;

        [NeedsDependency(Required = false)]
        private readonly IAcousticOptionsFeature? _acousticOptionsFeature;

        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature? _environmentsFeature;

        /// <summary>
        /// Required binaural dependency; it is dereferenced with the null-forgiving operator during
        /// binaural resolution.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IBleNonPairableAccessoriesSubFeature? _otherSide;

        [NeedsBinauralDependency(Required = false)]
        private readonly ITinnitusFeature? _otherSideTinnitusFeature;

        [NeedsBinauralDependency(Required = false)]
        private readonly IAcousticOptionsFeature? _otherSideAcousticOptionsFeature;

        /// <summary>
        /// Each adjustment stays null when its position map was passed as null, so callers must
        /// check before use.
        /// </summary>
        public IAdjustment<FavoriteButtonAction>? FavoriteButtonAction { get; }

        public IAdjustment<MicrophoneLevel>? AidMicrophoneLevelDuringStreaming { get; }

        public IAdjustment<MicrophoneLevel>? AidMicrophoneLevelDuringNuanceStreaming { get; }

        public IAdjustment<MicrophoneLevel>? AidMicrophoneLevelDuringPhoneStreaming { get; }

        private readonly FavoriteButtonAction _defaultFavoriteButtonAction;

        /// <summary>
        /// Created during local resolution when a tinnitus feature exists, otherwise lazily during
        /// binaural resolution, and shared by every tinnitus link.
        /// </summary>
        private FavoriteButtonActionDependsOnTinnitusRule? _favoriteButtonActionDependsOnTinnitusRule;

        /// <summary>
        /// Only created when both streaming adjustments and the acoustic options feature exist; all
        /// later uses check it for null.
        /// </summary>
        private AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule? _aidMicrophoneLevelDependsOnAcousticOptionsRule;

        /// <summary>
        /// Set only in the constructor's multi-value branch; otherwise it keeps its default of 0.
        /// </summary>
        private int _favoriteButtonActionPreferredIndex;

        /// <summary>
        /// Holds the disposables returned by binaural DependsOn calls; an entry can be null when
        /// the local adjustment is null, which is why disposal uses the null-conditional call.
        /// </summary>
        private readonly IList<IDisposable> _binauralAdjustmentDependencies = new List<IDisposable>();

        public BleNonPairableAccessoriesSubFeature(
            IPositionMap<FavoriteButtonAction>? favoriteButtonActionPositionMap,
            IPositionMap<MicrophoneLevel>? aidMicrophoneLevelDuringStreamingPositionMap,
            IPositionMap<MicrophoneLevel>? aidMicrophoneLevelDuringNuanceStreamingPositionMap,
            IPositionMap<MicrophoneLevel>? aidMicrophoneLevelDuringPhoneStreamingPositionMap,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            FavoriteButtonAction defaultFavoriteButtonAction,
            bool isPiccolo,
            Logger logger)
        {
            _defaultFavoriteButtonAction = defaultFavoriteButtonAction.ThrowIfNull(nameof(defaultFavoriteButtonAction));
            // Both factories are validated even though the position map factory is only used in
            // the multi-value branch.
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            positionMapFactory.ThrowIfNull(nameof(positionMapFactory));
            var positionLogger = logger.BindCategory(nameof(BleNonPairableAccessoriesSubFeature));

            if (favoriteButtonActionPositionMap != null)
            {
                var positionMap = favoriteButtonActionPositionMap;

                if (isPiccolo)
                {
                    // With more than one value per item, the default best-position search is
                    // replaced by one that keeps only enabled positions whose string parameter
                    // values match and compares the parameter at the short-press index.
                    if (favoriteButtonActionPositionMap.NumberOfValuesPerItem > 1)
                    {
                        var parameterIdentifier = new ParameterIdentifier("NormalLocalUiFeatureMap", "RemoteControlFeatureIdShortPress");
                        // The index is looked up by parameter name and context in the given map.
                        _favoriteButtonActionPreferredIndex = favoriteButtonActionPositionMap.GetParameterIndex(parameterIdentifier.Name, parameterIdentifier.Context);
                        var findBestPositionFunction = new FindBestPositionFunctionBuilder<FavoriteButtonAction>()
                            .WithEnabledItemFilteringOption(BestPositionEnabledItemFilteringOption.EnabledPositionsOnly)
                            .WithStringMatchingOption(BestPositionStringMatchingOption.MatchingStringParameterValuesOnly)
                            .AddParameterIndexComparisonFilter(_favoriteButtonActionPreferredIndex)
                            .Build();

                        // The wrapped map replaces the original, so the adjustment below uses the
                        // custom best-position search; in every other case the original map is
                        // used unchanged.
                        positionMap = positionMapFactory.OverrideFindBestPositionBehavior(
                            favoriteButtonActionPositionMap,
                            findBestPositionFunction.FindBestPosition);
                    }
                }

                // All adjustments share one logger bound to this class's category.
                FavoriteButtonAction = adjustmentFactory.CreateAdjustment(positionMap, nameof(IBleNonPairableAccessoriesSubFeature), nameof(FavoriteButtonAction), positionLogger);
            }

            if (aidMicrophoneLevelDuringStreamingPositionMap != null)
            {
                AidMicrophoneLevelDuringStreaming = adjustmentFactory.CreateAdjustment(aidMicrophoneLevelDuringStreamingPositionMap, nameof(IBleNonPairableAccessoriesSubFeature), nameof(AidMicrophoneLevelDuringStreaming), positionLogger);
            }

            if (aidMicrophoneLevelDuringNuanceStreamingPositionMap != null)
            {
                AidMicrophoneLevelDuringNuanceStreaming = adjustmentFactory.CreateAdjustment(aidMicrophoneLevelDuringNuanceStreamingPositionMap, nameof(IBleNonPairableAccessoriesSubFeature), nameof(AidMicrophoneLevelDuringNuanceStreaming), positionLogger);
            }

            if (aidMicrophoneLevelDuringPhoneStreamingPositionMap != null)
            {
                AidMicrophoneLevelDuringPhoneStreaming = adjustmentFactory.CreateAdjustment(aidMicrophoneLevelDuringPhoneStreamingPositionMap, nameof(IBleNonPairableAccessoriesSubFeature), nameof(AidMicrophoneLevelDuringPhoneStreaming), positionLogger);
            }
        }

        public void OnDependenciesResolved()
        {
            if (FavoriteButtonAction != null)
            {
                // Looks for the preset whose PresetIndex is 3; any missing link in the chain (no
                // feature, no presets, no match) yields null.
                IAdjustment<EnvironmentName>? memoryFourEnvironmentNameAdjustment = _environmentsFeature?.FeaturePresets?.FirstOrDefault(x => x.PresetIndex == 3)?.Environment;
                var favoriteButtonActionDependsOnMemoryFourEnvironmentRule = new FavoriteButtonActionDependsOnMemoryFourEnvironmentRule(_defaultFavoriteButtonAction);

                if (memoryFourEnvironmentNameAdjustment != null)
                {
                    // This has to be done aside from a FavoriteButtonAction DependsOn all Tinnitus features
                    // as the Tinnitus setting is a separate concern from whether the favorite button action is enabled.
                    FavoriteButtonAction?.DependsOn(memoryFourEnvironmentNameAdjustment, favoriteButtonActionDependsOnMemoryFourEnvironmentRule);
                }
                else
                {
                    // Without a memory-four environment there is nothing to depend on, so the rule
                    // is applied once right away with no changing adjustment and no change info.
                    favoriteButtonActionDependsOnMemoryFourEnvironmentRule.Apply(changingAdjustment: null, positionChangeInfo: null, FavoriteButtonAction);
                }
            }

            if (_tinnitusFeature != null)
            {
                // Select is lazy; the same sequence is handed to the rule and enumerated by the
                // loop below.
                IEnumerable<IAdjustment<TinnitusStimulusMode>> tinnitusStimulusModeAdjustments = _tinnitusFeature.FeaturePresets.Select(x => x.TinnitusStimulusMode);
                _favoriteButtonActionDependsOnTinnitusRule = new FavoriteButtonActionDependsOnTinnitusRule(tinnitusStimulusModeAdjustments, _defaultFavoriteButtonAction);

                // This has to be done aside from a FavoriteButtonAction DependsOn for the memory four environment adjustment
                // as the Tinnitus setting is a separate concern from whether the favorite button action is enabled.
                foreach (var tinnitusStimulusModeAdjustment in tinnitusStimulusModeAdjustments)
                {
                    // Presets with no stimulus mode adjustment are skipped.
                    if (tinnitusStimulusModeAdjustment != null)
                    {
                        FavoriteButtonAction?.DependsOn(tinnitusStimulusModeAdjustment, _favoriteButtonActionDependsOnTinnitusRule);
                    }
                }
            }

            // The nuance streaming level takes no part in this rule; only the general and phone
            // streaming levels are passed to it.
            if (AidMicrophoneLevelDuringStreaming != null && AidMicrophoneLevelDuringPhoneStreaming != null && _acousticOptionsFeature != null)
            {
                _aidMicrophoneLevelDependsOnAcousticOptionsRule = new AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule(
                    AidMicrophoneLevelDuringStreaming,
                    AidMicrophoneLevelDuringPhoneStreaming,
                    _acousticOptionsFeature);

                // Each modeling vent change re-applies the rule with that event's arguments; the
                // lambda reads the field, which was assigned just above.
                _acousticOptionsFeature.ModelingVent.PositionChanged += (sender, args) => _aidMicrophoneLevelDependsOnAcousticOptionsRule.Apply(args);

                // Earbud is optional on the acoustic options feature, so its change event is
                // subscribed only when it exists.
                if (_acousticOptionsFeature.Earbud != null)
                {
                    _acousticOptionsFeature.Earbud.PositionChanged += (sender, args) => _aidMicrophoneLevelDependsOnAcousticOptionsRule.Apply(args);
                }
            }
        }

        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (_otherSideTinnitusFeature != null)
            {
                if (_favoriteButtonActionDependsOnTinnitusRule == null)
                {
                    // If no local tinnitus feature was found, the rule starts with an empty local
                    // list so the other side's stimulus modes can still drive the favorite button
                    // action.
                    _favoriteButtonActionDependsOnTinnitusRule = new FavoriteButtonActionDependsOnTinnitusRule(Enumerable.Empty<IAdjustment<TinnitusStimulusMode>>(), _defaultFavoriteButtonAction);
                }

                IEnumerable<IAdjustment<TinnitusStimulusMode>> otherSideTinnitusSimulusModeAdjustments = _otherSideTinnitusFeature.FeaturePresets.Select(x => x.TinnitusStimulusMode);
                // The rule learns about the other side's adjustments;
                // OnBinauralDisconnectReferences later passes null here.
                _favoriteButtonActionDependsOnTinnitusRule.AddOtherSideTinnitusAdjustments(otherSideTinnitusSimulusModeAdjustments);

                // This has to be done aside from a FavoriteButtonAction DependsOn for the memory four environment adjustment
                // as the Tinnitus setting is a separate concern from whether the favorite button action is enabled.
                foreach (var tinnitusStimulusModeAdjustment in otherSideTinnitusSimulusModeAdjustments)
                {
                    // Each binaural DependsOn result is kept so it can be disposed when the aids
                    // are unlinked. Local dependencies are not kept, because they live as long as
                    // this object. Presets with no stimulus mode adjustment are skipped.
                    if (tinnitusStimulusModeAdjustment != null)
                    {
                        _binauralAdjustmentDependencies.Add(FavoriteButtonAction?.DependsOn(tinnitusStimulusModeAdjustment, _favoriteButtonActionDependsOnTinnitusRule));
                    }
                }
            }

            // The other side's acoustic options reach the rule only if the local rule was created
            // during local resolution.
            if (_otherSideAcousticOptionsFeature != null && _aidMicrophoneLevelDependsOnAcousticOptionsRule != null)
            {
                _aidMicrophoneLevelDependsOnAcousticOptionsRule.AcousticOptionsFeatureOtherSide = _otherSideAcousticOptionsFeature;
            }

            // Mirrors the other side's favorite button position, ignoring changes while
            // deserializing and while this adjustment is disabled.
            if (_otherSide!.FavoriteButtonAction != null)
            {
                _binauralAdjustmentDependencies.Add(FavoriteButtonAction?.DependsOn(
                    _otherSide.FavoriteButtonAction,
                    MirrorPositionRule<FavoriteButtonAction>.Common.IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
            }

            // The general streaming level is mirrored from the other side, ignoring
            // deserialization; the nuance streaming level is not mirrored.
            if (_otherSide.AidMicrophoneLevelDuringStreaming != null)
            {
                _binauralAdjustmentDependencies.Add(
                    AidMicrophoneLevelDuringStreaming?.DependsOn(
                        _otherSide.AidMicrophoneLevelDuringStreaming,
                        MirrorPositionRule<MicrophoneLevel>.Common.IgnoreWhenDeserializing()));
            }

            // The phone streaming level is mirrored the same way as the general streaming level.
            if (_otherSide.AidMicrophoneLevelDuringPhoneStreaming != null)
            {
                _binauralAdjustmentDependencies.Add(
                    AidMicrophoneLevelDuringPhoneStreaming?.DependsOn(
                        _otherSide.AidMicrophoneLevelDuringPhoneStreaming,
                        MirrorPositionRule<MicrophoneLevel>.Common.IgnoreWhenDeserializing()));
            }
        }

        /// <summary>
        /// Undoes the binaural wiring: each kept link is disposed and the list is cleared, so a
        /// later disconnect does not dispose the same links twice.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            foreach (var dependency in _binauralAdjustmentDependencies)
            {
                dependency?.Dispose();
            }

            _binauralAdjustmentDependencies.Clear();

            if (_aidMicrophoneLevelDependsOnAcousticOptionsRule != null)
            {
                // Removes the other side's acoustic options from the rule so it stops using the
                // unlinked side.
                _aidMicrophoneLevelDependsOnAcousticOptionsRule.AcousticOptionsFeatureOtherSide = null;
            }

            if (_favoriteButtonActionDependsOnTinnitusRule != null)
            {
                // Counterpart of the binaural AddOtherSideTinnitusAdjustments call, this time
                // passing null.
                _favoriteButtonActionDependsOnTinnitusRule.AddOtherSideTinnitusAdjustments(null);
            }
        }

        /// <summary>
        /// Checks whether the favorite button map contains the given action; if so it returns the
        /// stored default, otherwise None, and also None when there is no favorite button
        /// adjustment.
        /// </summary>
        private FavoriteButtonAction GetDefaultFavoriteButtonActionFromPositionMap(FavoriteButtonAction defaultAction)
        {
            var hasDefaultAction = FavoriteButtonAction?.PositionMap.ContainsPosition(defaultAction) ?? false;
            return hasDefaultAction ? _defaultFavoriteButtonAction : PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction.None;
        }

        /// <summary>
        /// Only the microphone level rule is re-applied here; if that rule was never created the
        /// call does nothing.
        /// </summary>
        public void ApplyBestFitRules()
        {
            if (_aidMicrophoneLevelDependsOnAcousticOptionsRule != null)
            {
                // A synthetic change from Large to Large, marked as not deserializing, makes the
                // rule recompute the microphone levels without any real vent change.
                var eventArgs = new PositionChangedEventArgs<ModelingVent>(ModelingVent.Large, ModelingVent.Large, isDeserializing: false);
                _aidMicrophoneLevelDependsOnAcousticOptionsRule.Apply(eventArgs);
            }
        }
    }
}

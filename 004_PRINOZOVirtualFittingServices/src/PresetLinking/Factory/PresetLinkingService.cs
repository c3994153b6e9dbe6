/*
 * Keeps the same-numbered adjustment in step across linked presets: after dependency injection, a
 * listener is attached to every adjustment of every preset in the feature collections given to the
 * constructor. When one of those adjustments moves in a linked preset, each other linked and
 * enabled preset gets its adjustment at the same index moved too. Integer adjustments shift by the
 * same offset, and all others, plus a fixed exception list, copy the new index as is. In one-way
 * mode only certain adjustments of one source preset propagate. A flag set while this service
 * writes a position makes the listeners ignore change events raised during that write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.PresetLinking.Factory
{
    public class PresetLinkingService : IPresetLinkingService, IVirtualFittingService, IDependencyResolutionListener
    {
        /// <summary>
        /// Injected before OnDependenciesResolved runs, and used by every listener on each change
        /// event.
        /// </summary>
        [NeedsDependency]
        private readonly IPresetLinkingFeature _presetLinkingFeature;

        [NeedsDependency]
        private readonly IPresetLinkingSuppression _presetLinkingSuppression;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        [NeedsDependency]
        private readonly IPresetEnabledFeature _presetEnabledFeature;

        /// <summary>
        /// Optional dependency that may stay null, which is why the exception list reaches it
        /// through the null-conditional operator.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;

        [NeedsDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _advancedEnvironmentClassificationFeature;

        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

        /// <summary>
        /// True only inside ChangeLinkedAdjustment, so listeners ignore change events raised while
        /// this service itself sets a linked adjustment.
        /// </summary>
        private bool _linkedAdjustmentChanging;
        /// <summary>
        /// Built by InitializeExceptionList; each entry maps a preset index to one adjustment of
        /// that preset, or to null when the owning feature is absent.
        /// </summary>
        private List<Func<int, object>> _adjustmentsToForceAbsolute;

        /// <summary>
        /// Only enumerated when OnDependenciesResolved runs.
        /// </summary>
        private readonly IEnumerable<IHasFeaturePresets<IFeaturePreset>> _availableFeatures;

        public PresetLinkingService(IEnumerable<IHasFeaturePresets<IFeaturePreset>> availableFeatures)
        {
            // A null collection throws here rather than at subscription time.
            availableFeatures.ThrowIfNull(nameof(availableFeatures));

            _availableFeatures = availableFeatures;
        }

        /// <summary>
        /// Chosen once per adjustment at subscription time, not per event; null results from the
        /// exception list never match, so absent features just fall through to the type check.
        /// </summary>
        private Action<IIndexedAdjustment, int, int> GetAdjustmentChangeAction(IIndexedAdjustment adjustment, int presetIndex)
        {
            // Example: if this adjustment is the same object as FrequencyTranslationBandwidth of
            // preset 2, the exception entry returns it for presetIndex 2, Equals is true, and the
            // linked value is copied absolutely even if it is an IAdjustment<int>.
            if (_adjustmentsToForceAbsolute.Any(getAdjustmentFunc => getAdjustmentFunc.Invoke(presetIndex)?.Equals(adjustment) == true))
            {
                return ChangeAbsolute;
            }

            // IAdjustment<int> adjustments move by the source's offset; every other adjustment
            // type takes the source's new index directly.
            return adjustment is IAdjustment<int> 
                ? (Action<IIndexedAdjustment, int, int>)ChangeRelative
                : ChangeAbsolute;
        }

        /// <summary>
        /// The old index is not needed because the target simply receives the source's new index.
        /// </summary>
        private void ChangeAbsolute(IIndexedAdjustment targetAdjustment, int newPositionIndex, int oldPositionIndex)
        {
            ChangeLinkedAdjustment(targetAdjustment, newPositionIndex);
        }

        private void ChangeRelative(IIndexedAdjustment targetAdjustment, int newPositionIndex, int oldPositionIndex)
        {
            // Example: the source moves from 3 to 5, giving an offset of +2, so a target at 4 is
            // asked for 6, which ChangeLinkedAdjustment then clamps if the target has fewer
            // positions.
            var positionIndexOffset = newPositionIndex - oldPositionIndex;
            var newAdjustmentIndex = targetAdjustment.PositionIndex + positionIndexOffset;

            ChangeLinkedAdjustment(targetAdjustment, newAdjustmentIndex);
        }

        private EventHandler<PositionIndexChangedEventArgs> CreatePositionChangeListener(IFeaturePresetCollection<IFeaturePreset> featurePresets,
            int presetIndex, int adjustmentIndex, Action<IIndexedAdjustment, int, int> adjustmentChangeAction)
        {
            // The closure captures the collection, preset index and adjustment index; linkage is
            // checked again on every event, so changes to the linked set take effect without
            // resubscribing.
            return (sender, args) => 
            {
                // Position changes caused by deserialization are never propagated.
                if (args.IsDeserializing) return;
                if (_linkedAdjustmentChanging) return;
                if (_presetLinkingSuppression.IsPresetLinkingSuppressed) return;
                // Presets that are not linked, or adjustments that one-way mode excludes, change
                // alone.
                if (IsAdjustmentLinked(featurePresets, presetIndex, adjustmentIndex))
                {
                    OnLinkedAdjustmentPositionIndexChanged(
                        featurePresets, presetIndex, adjustmentIndex, args.OldPositionIndex, args.NewPositionIndex, adjustmentChangeAction);
                }
            };
        }

        private bool IsAdjustmentLinked(IFeaturePresetCollection<IFeaturePreset> featurePresets, int presetIndex, int adjustmentIndex)
        {
            return IsPresetLinked(presetIndex) && IsAdjustmentLinkable(featurePresets, presetIndex, adjustmentIndex);
        }

        private bool IsPresetLinked(int presetIndex)
        {
            // Linking only counts when at least two presets are linked and this preset is one of
            // them.
            return _presetLinkingFeature.HasAtLeastTwoLinkedPresets &&
                   _presetLinkingFeature.GetLinkedPresetIndexes().Contains(presetIndex);
        }

        private bool IsAdjustmentLinkable(IFeaturePresetCollection<IFeaturePreset> featurePresets, int presetIndex, int adjustmentIndex)
        {
            // Without one-way mode every adjustment of a linked preset is linkable; with it, only
            // the ones that pass the one-way check are.
            return
                !_presetLinkingFeature.IsOneWayPresetLinkingActive.Position ||
                IsAdjustmentOneWayLinkable(featurePresets, presetIndex, adjustmentIndex);
        }

        private bool IsAdjustmentOneWayLinkable(IFeaturePresetCollection<IFeaturePreset> featurePresets, int presetIndex, int adjustmentIndex)
        {
            // In one-way mode only the preset returned by GetStarNormalPresetIndex can act as a
            // source.
            if (!IsPresetOneWayLinkable(presetIndex))
            {
                return false;
            }

            var sourceAdjustment = featurePresets[presetIndex].OrderedAdjustments[adjustmentIndex];
            var availableOneWayLinkableAdjustments = GetOneWayLinkableAdjustments(presetIndex);

            // Uses reference equality, so only the exact adjustment objects held by the Meco
            // preset at this index match, not equal values from other features.
            return availableOneWayLinkableAdjustments.Any(mecoAdjustment => mecoAdjustment == sourceAdjustment);
        }

        private bool IsPresetOneWayLinkable(int presetIndex)
        {
            return presetIndex == _environmentsFeature.GetStarNormalPresetIndex();
        }

        private IEnumerable<IAdjustment<int>> GetOneWayLinkableAdjustments(int presetIndex)
        {
            var mecoPreset = _mecoFeature.FeaturePresets[presetIndex];
            // Meco gain and max-output adjustments are the only sources that propagate in one-way
            // mode.
            return mecoPreset.UnconstrainedGainSoft
                .Concat(mecoPreset.UnconstrainedGainModerate)
                .Concat(mecoPreset.UnconstrainedGainLoud)
                .Concat(mecoPreset.MaxOutput);
        }

        private void OnLinkedAdjustmentPositionIndexChanged(
            IFeaturePresetCollection<IFeaturePreset> featurePresets, int sourcePresetIndex, int adjustmentIndex, 
            int oldPositionIndex, int newPositionIndex, Action<IIndexedAdjustment, int, int> adjustmentChangeAction)
        {
            foreach (var presetIndex in _presetLinkingFeature.GetLinkedPresetIndexes())
            {
                // The source preset and disabled presets are skipped; other linked presets get the
                // change.
                if (presetIndex != sourcePresetIndex && IsPresetEnabled(presetIndex))
                {
                    // Relies on adjustments with the same index in OrderedAdjustments
                    // corresponding across presets of one collection.
                    var linkedAdjustment = featurePresets[presetIndex].OrderedAdjustments[adjustmentIndex];
                    adjustmentChangeAction(linkedAdjustment, newPositionIndex, oldPositionIndex);
                }
            }
        }

        private bool IsPresetEnabled(int presetIndex)
        {
            return _presetEnabledFeature.FeaturePresets[presetIndex].IsPresetEnabled.Position;
        }
        
        private void ChangeLinkedAdjustment(IIndexedAdjustment targetAdjustment, int newPositionIndex)
        {
            try
            {
                _linkedAdjustmentChanging = true;
                // Example: a target with 5 positions asked for 6 is set to 4, and a request of -1
                // is set to 0.
                newPositionIndex = newPositionIndex.LimitByBounds(0, targetAdjustment.NumberOfPositions - 1);

                // A disabled target, or a clamped position that the target does not allow, leaves
                // the target unchanged.
                if (!targetAdjustment.Enabled || !targetAdjustment.IsPositionIndexEnabled(newPositionIndex))
                {
                    return;
                }

                targetAdjustment.PositionIndex = newPositionIndex;
            }
            finally
            {
                // Resets the flag on the early return and on exceptions, so later events are not
                // silently dropped.
                _linkedAdjustmentChanging = false;
            }
        }

        public void OnDependenciesResolved()
        {
            // Must come first, because GetAdjustmentChangeAction reads the exception list for
            // every adjustment below.
            InitializeExceptionList();

            var featurePresetCollections = _availableFeatures.Select(f => f.FeaturePresets);
            foreach (var featurePresetCollection in featurePresetCollections)
            {
                // Presets are enumerated from the collection itself, while the collection is still
                // passed to each listener for index lookups.
                var featurePresets = featurePresetCollection.Cast<IFeaturePreset>(); 
                foreach (var featurePreset in featurePresets)
                {
                    for (int i = 0; i < featurePreset.OrderedAdjustments.Count; i++)
                    {
                        var adjustment = featurePreset.OrderedAdjustments[i];
                        // Uses the preset's own PresetIndex, not its position in the enumeration,
                        // both for exception matching and for linkage checks.
                        var adjustmentChangeAction = GetAdjustmentChangeAction(adjustment, featurePreset.PresetIndex);

                        adjustment.PositionIndexChanged += CreatePositionChangeListener(featurePresetCollection, featurePreset.PresetIndex, i, adjustmentChangeAction);
                    }
                }
            }
        }

        private void InitializeExceptionList()
        {
            // Each entry resolves the adjustment for a given preset index, so one list serves
            // every preset; entries for missing optional features yield null.
            _adjustmentsToForceAbsolute = new List<Func<int, object>>
            {
                // FTE Bandwidth
                (i) => _frequencyTranslationFeature?.FeaturePresets[i].FrequencyTranslationBandwidth,
                
                // FTE Gain
                (i) => _frequencyTranslationFeature?.FeaturePresets[i].FrequencyTranslationGain,
                
                // AEC Adaptation Strengths
                (i) => _advancedEnvironmentClassificationFeature?.FeaturePresets[i].SpeechInNoiseGainReductionLevel,
                (i) => _advancedEnvironmentClassificationFeature?.FeaturePresets[i].TransientNoiseReductionLevel,
                (i) => _advancedEnvironmentClassificationFeature?.FeaturePresets[i].WindGainReductionLevel,
                (i) => _advancedEnvironmentClassificationFeature?.FeaturePresets[i].MachineGainReductionLevel,
                (i) => _advancedEnvironmentClassificationFeature?.FeaturePresets[i].MusicGainAdaptationStrength,
                
                 // Compression Controls
                (i) => _mecoFeature?.FeaturePresets[i].Expansion,
                (i) => _mecoFeature?.FeaturePresets[i].FastCompressorGain
            };
        }
    }
}

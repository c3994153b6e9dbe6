/*
 * Keeps an indicator's pre-cue setting in step with its state: pre-cue is available only when the
 * indicator is enabled and its style is in the PureTone category. When that condition stops
 * holding, the current pre-cue choice is remembered per indicator group, or per event name when
 * there is no group, and pre-cue is switched off. When it holds again, pre-cue is re-enabled and
 * its position is taken from comparable indicators or from the remembered choice. During
 * deserialization only availability is set, and nothing is remembered or restored.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class EnablePreCueIndicatorRule
    {
        private readonly IIndicatorsFeature _indicatorsFeature;
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// Remembered pre-cue positions, keyed by group identifier string. Entries are overwritten
        /// on each disable and live as long as the rule.
        /// </summary>
        private readonly Dictionary<string, bool> _preCueEnabledCache = new Dictionary<string, bool>();

        public EnablePreCueIndicatorRule(IIndicatorsFeature indicatorsFeature, IEnvironmentsFeature environmentsFeature)
        {
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
        }
        
        public void Apply(IIndicator changingIndicator, bool isDeserializing)
        {
            // lockedValue is the availability pre-cue should have after this change.
            var lockedValue = changingIndicator.Enabled.Position
                              && changingIndicator.IndicatorStyle.Position.Category == IndicatorStyleCategory.PureTone;
            
            // While loading, the stored position is left as it is and only the enabled flag is
            // aligned.
            if (isDeserializing)
            {
                changingIndicator.PreCueEnabled.Enabled = lockedValue;
                return;
            }
            
            // The position is cached before it is forced to false, so the choice can be restored
            // when pre-cue becomes available again.
            if (!lockedValue // the new value would be OFF
                && changingIndicator.PreCueEnabled.Enabled)
            {
                _preCueEnabledCache[GetGroupIdentifierString(changingIndicator.IndicatorType)] =
                    changingIndicator.PreCueEnabled.Position;

                changingIndicator.PreCueEnabled.SetPositionEvenIfDisabled(false);
                changingIndicator.PreCueEnabled.Enabled = false;
            }
            else if (lockedValue // the new value would be ON
                && !changingIndicator.PreCueEnabled.Enabled)
            {
                changingIndicator.PreCueEnabled.Enabled = true;
                // Availability is restored first, and then the position is chosen.
                changingIndicator.PreCueEnabled.Position = CalculateIfPreCueShouldBeTurnedOn(changingIndicator);
            }
        }

        private static string GetGroupIdentifierString(IndicatorEvent indicatorEvent)
        {
            var groupId = indicatorEvent.GetGroupId();
            // Events with group id None are keyed by their Name. Otherwise the group id's string
            // is the key, so all events of a group share one remembered value.
            return groupId != IndicatorGroupId.None ? groupId.ToString() : indicatorEvent.Name;
        }
        
        /// <summary>
        /// Decision order: other volume-control indicators first, then comparable MemoryChange
        /// indicators, then the cache. A missing cache entry yields false.
        /// </summary>
        private bool CalculateIfPreCueShouldBeTurnedOn(IIndicator changingIndicator)
        {
            if (changingIndicator.IndicatorType.IsVolumeControlIndicator)
            {
                // Every other volume-control indicator counts here, whether or not it is enabled,
                // unlike the MemoryChange branch.
                var volumeControlIndicators = _indicatorsFeature.AllIndicators
                    .Where(ind => ind != changingIndicator && ind.IndicatorType.IsVolumeControlIndicator)
                    .ToArray();

                // if EXISTING VC indicator has PreCue enabled, turn the new VC indicator preCue ON
                if (volumeControlIndicators.Any(ind => ind.PreCueEnabled?.Position == true))
                    return true;

                // if EXISTING PureTone VC indicators are ON, turn new VC indicator preCue OFF
                if (volumeControlIndicators.Any(ind => ind.IndicatorStyle.Position.Category == IndicatorStyleCategory.PureTone))
                    return false;
            }
            else if (changingIndicator.IndicatorType == IndicatorEvent.MemoryChange)
            {
                // Only enabled MemoryChange indicators are compared, and only those whose preset
                // environment has the same telephone relation as the changing one.
                var memoryEvents = _indicatorsFeature.AllIndicators
                    .Where
                    (
                        ind => ind.Enabled.Position && ind != changingIndicator
                                                    && ind.IndicatorType == IndicatorEvent.MemoryChange
                                                    && IsTelephoneRelated(ind) == IsTelephoneRelated(changingIndicator)
                    );

                // if EXISTING Salient indicator has PreCue enabled, turn the new Salient indicator preCue ON
                if (memoryEvents.Any(ind => ind.PreCueEnabled?.Position == true))
                    return true;

                // if EXISTING PureTone Salients are ON, turn new Salient preCue OFF
                if (memoryEvents.Any(ind => ind.IndicatorStyle.Position.Category == IndicatorStyleCategory.PureTone))
                    return false;
            }
                
            return _preCueEnabledCache.TryGetValue(GetGroupIdentifierString(changingIndicator.IndicatorType), out var value) && value;
        }

        private bool IsTelephoneRelated(IIndicator indicator)
        {
            // An indicator without a preset index counts as not telephone-related. The index is
            // used directly to look up FeaturePresets.
            if (indicator.PresetIndex != null)
            {
                var preset = _environmentsFeature.FeaturePresets[indicator.PresetIndex.Value];
                return preset.Environment.Position.IsTelephoneRelatedEnvironment;
            }

            return false;
        }
    }
}

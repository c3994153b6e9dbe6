/*
 * Copies indicator settings from a source hearing aid in order. It copies three feature-wide
 * adjustments and the feature's indicator table, then each mapped preset's indicator table, then
 * the mobile presets both aids share, and finally the LED-enabled adjustment. The shared
 * dictionary helper touches only events the destination already has.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class IndicatorsSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        [NeedsDependency]
        private readonly IIndicatorsFeature _indicatorsFeature;

        /// <summary>
        /// Declares seven sub-services that come before this one, so indicators are transferred
        /// after their copies.
        /// </summary>
        public override IReadOnlyList<System.Type> NeedsToRunAfter => new[]
        {
            typeof(AccessoriesSwapFitSubService),
            typeof(EmergencyManagementSwapFitSubService),
            typeof(TouchToneOnDemandSwapFitSubService),
            typeof(CrosSwapFitSubService),
            typeof(TinnitusSwapFitSubService),
            typeof(UserControlsSwapFitSubService),
            typeof(VolumeControlSwapFitSubService),
        };

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var indicatorsFeatureSource = sourceVirtualHearingAid.GetComponent<IIndicatorsFeature>();
            if (indicatorsFeatureSource == null)
            {
                return;
            }

            // Every indicator transfer here uses SwapFromAdjustmentIgnoringEnabled, except the one
            // SetPositionEvenIfDisabled call near the end.
            _indicatorsFeature.AutomaticLevelChangeEnabledAdjustment.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureSource.AutomaticLevelChangeEnabledAdjustment);
            _indicatorsFeature.VolumeControlSchemeAdjustment.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureSource.VolumeControlSchemeAdjustment);
            _indicatorsFeature.SpeechLanguageAdjustment.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureSource.SpeechLanguageAdjustment);
            SwapFromReadOnlyDictionary(indicatorsFeatureSource.Indicators, _indicatorsFeature.Indicators);

            // Preset indicator tables are matched the same way, with the source preset chosen by
            // the mapped index.
            ForEachSupportedPreset(_indicatorsFeature, (IIndicatorsFeaturePreset destPreset, int sourceIndex) =>
            {
                var sourcePreset = indicatorsFeatureSource.FeaturePresets[sourceIndex];
                SwapFromReadOnlyDictionary(sourcePreset.Indicators, destPreset.Indicators);
            }, isDuringReceiverChange, presetMap);

            // Copy Mobile Presets if the source and destination HearingAids are both Mobile capable
            if (sourceVirtualHearingAid.PresetConfiguration.MobilePresets.Any() && PresetConfiguration.MobilePresets.Any())
            {
                // Only mobile presets listed in both aids' configurations are copied. For example,
                // destination {m1, m2} and source {m2, m3} copy just m2. Each preset value is used
                // directly as the index into both FeaturePresets lists.
                foreach (var mobilePresetToCopy in PresetConfiguration.MobilePresets.Where(mp => sourceVirtualHearingAid.PresetConfiguration.MobilePresets.Contains(mp)))
                {
                    var mobilePresetSource = indicatorsFeatureSource.FeaturePresets[mobilePresetToCopy];
                    var mobilePresetDest = _indicatorsFeature.FeaturePresets[mobilePresetToCopy];
                    SwapFromReadOnlyDictionary(mobilePresetSource.Indicators, mobilePresetDest.Indicators);
                }
            }

            // If the Auracast Indicator settings were enabled, but the destination hearing aid does not support these and is not enabled,
            // then the destination IsLedEnabled Adjustment needs to be left in a Disabled state as not to break the fitting software
            // (Else it goes to an Enabled state with no underlying setter in the algorithm to set at program time)
            // (Unavoidable and purposeful. Auracast Indicator settings cannot become a part of standard Indicators)
            if (indicatorsFeatureSource.IsLedEnabled == null && _indicatorsFeature.IsLedEnabled != null)
            {
                // Sets the destination position to true even if its adjustment is disabled, since
                // there is no source value to take.
                _indicatorsFeature.IsLedEnabled.SetPositionEvenIfDisabled(true);
            }
            else
            {
                // When the source has an LED adjustment, it is transferred with the same
                // ignoring-enabled swap as the rest.
                _indicatorsFeature.IsLedEnabled.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureSource.IsLedEnabled);
            }
        }

        /// <summary>
        /// Walks only the destination's events: an event missing from the source is left untouched,
        /// and a source-only event is ignored. For example, destination {A, B} and source {B, C}
        /// copy only B.
        /// </summary>
        protected static void SwapFromReadOnlyDictionary(IReadOnlyDictionary<IndicatorEvent, IIndicator> indicatorsFeatureIndicatorsSource,
                                                         IReadOnlyDictionary<IndicatorEvent, IIndicator> indicatorsFeatureIndicatorsDest)
        {
            foreach (var kvp in indicatorsFeatureIndicatorsDest)
            {
                if (indicatorsFeatureIndicatorsSource.ContainsKey(kvp.Key))
                {
                    // The six parts of each indicator are swapped one by one, each looked up again
                    // in the source by the same key.
                    kvp.Value.Enabled.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureIndicatorsSource[kvp.Key].Enabled);
                    kvp.Value.Frequency.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureIndicatorsSource[kvp.Key].Frequency);
                    kvp.Value.IndicatorStyle.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureIndicatorsSource[kvp.Key].IndicatorStyle);
                    kvp.Value.Level.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureIndicatorsSource[kvp.Key].Level);
                    kvp.Value.IndicatorPhrase.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureIndicatorsSource[kvp.Key].IndicatorPhrase);
                    kvp.Value.PreCueEnabled.SwapFromAdjustmentIgnoringEnabled(indicatorsFeatureIndicatorsSource[kvp.Key].PreCueEnabled);
                }
            }
        }
    }
}

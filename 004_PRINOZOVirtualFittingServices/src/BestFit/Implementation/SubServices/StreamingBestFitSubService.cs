/*
 * Resets streaming equalizer gain during best fit. A single-preset run resets only that preset's
 * gain. A run over all presets resets the global streaming equalizer gain when the feature has
 * one, and otherwise resets each preset's gain in turn.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Streaming;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class StreamingBestFitSubService : BestFitSubServiceBase
    {
        /// <summary>
        /// Required dependency that is dereferenced without null checks.
        /// </summary>
        [NeedsDependency]
        private readonly IStreamingFeature _streamingFeature;

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            ResetStreamingEqualizer(presetIndex);
        }

        public override void ApplyBestFitAll(int starNormalPresetIndex, IReadOnlyCollection<int> affectedPresetIndexes, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // Null selects the all-presets path; the preset index and affected preset list given
            // to ApplyBestFitAll are not used.
            ResetStreamingEqualizer(null);
        }

        private void ResetStreamingEqualizer(int? presetIndex)
        {
            if (presetIndex.HasValue)
            {
                _streamingFeature.FeaturePresets[presetIndex.Value].ResetStreamingEqualizerGain();
            }
            else
            {
                // The global and per-preset paths exclude each other: presets are reset one by one
                // only when there is no global gain adjustment.
                if(_streamingFeature.GlobalStreamingEqualizerGain != null)
                {
                    _streamingFeature.ResetStreamingEqualizerGain();
                }
                else
                {
                    foreach (var streamingPreset in _streamingFeature.FeaturePresets)
                    {
                        streamingPreset.ResetStreamingEqualizerGain();
                    }
                }
            }

        }
    }
}

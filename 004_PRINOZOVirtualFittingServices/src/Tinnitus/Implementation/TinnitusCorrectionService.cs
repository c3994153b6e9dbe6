using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetMatch.Implementation;

namespace PRINOZO.VirtualFitting.Services.Tinnitus.Implementation
{
    /// <summary>
    /// Fixes tinnitus values after a preset is loaded from .vfitx or .hiiaf file. 
    /// It corrects tinnitus values in stimuli which have last three bands maxed out.
    /// This can happen with some old .vfitx and .hiiaf files.
    /// </summary>
    public class TinnitusCorrectionService : IVirtualFittingService, IDependencyResolutionListener
    {
        /// <summary>
        /// Only stimuli with at least 16 bands are checked; bands 12 to 15 are indexed directly
        /// below.
        /// </summary>
        private void CorrectParameterValues(int presetIndex)
        {
            var preset = _tinnitusFeature.FeaturePresets[presetIndex];
            // Presets without an enabled stimulus keep their loaded values.
            if(!preset.IsStimulusEnabled()) return;

            var bands = preset.Bands;
            if (bands.Count < 16)
                return;

            var modelInputPreset = preset as IModelInputTinnitusPresetStimulus;
            // A preset that cannot give its sub-band shaping cannot be corrected, so this fails
            // loudly instead of skipping it.
            if(!(preset is IModelInputTinnitusPresetStimulus))
            {
                throw new InvalidOperationException("Not able to cast Tinnitus feature preset to gain access tinnitus parameter values for preset " + preset.PresetIndex);
            }

            //This correction procedure applies only to vfitx and hiiaf files that have been saved previously,
            //since the tinnitus bands are automatically maxed out when preset is created from scratch.
            IModelInputTinnitusPresetStimulus presetModelInput = modelInputPreset;
            // The correction runs only for the pattern of band 12 below its maximum while bands
            // 13, 14 and 15 all sit at their maximum enabled position. Any other pattern,
            // including all four at maximum, is left as loaded.
            if (bands[12].Position != bands[12].PositionMap.FindMaxEnabledPosition() &&
                bands[13].Position == bands[13].PositionMap.FindMaxEnabledPosition() &&
                bands[14].Position == bands[14].PositionMap.FindMaxEnabledPosition() &&
                bands[15].Position == bands[15].PositionMap.FindMaxEnabledPosition())
            {   //Tinnitus stimulus bands up to band 12  were already corrected in the vfitx/hiiaf file and have not been maxed out. 
                //Thus only bands 13,14,15 are maxed out and must be corrected.

                //Because vfitx and hiiaf files have passed a complete round trip with band 12 not being maxed out, 
                //it can be assumed that the stimulus level at band 12 is not over the LDL.
                var tone12Level = _tinnitusModelingService.GetStimulusLevel(preset.PresetIndex, 12, CouplerMode.TwoCc);

                //extend the tone with same level at bands 13,14,and 15.
                TinnitusTargetMatchService.SetTinnitusBandAdjustmentUsingDigitalValue(preset, 13, _tinnitusModelingService.GetDigitalStimulusLevel(tone12Level, 13), presetModelInput.TinnitusTherapySubBandShaping.AsArray());
                // Each band converts the same band 12 acoustic level to its own digital value, so
                // the digital values may differ per band while the acoustic level matches.
                TinnitusTargetMatchService.SetTinnitusBandAdjustmentUsingDigitalValue(preset, 14, _tinnitusModelingService.GetDigitalStimulusLevel(tone12Level, 14), presetModelInput.TinnitusTherapySubBandShaping.AsArray());
                TinnitusTargetMatchService.SetTinnitusBandAdjustmentUsingDigitalValue(preset, 15, _tinnitusModelingService.GetDigitalStimulusLevel(tone12Level, 15), presetModelInput.TinnitusTherapySubBandShaping.AsArray());
            }
        }

        #region IDependencyResolutionListener implementation
#pragma warning disable 649 // 649 - The compiler is not able to see that objects are injected (through reflection).
        [NeedsDependency]
        private readonly ITinnitusFeature _tinnitusFeature;

        [NeedsDependency]
        private readonly ITinnitusModelingService _tinnitusModelingService;

        [NeedsDependency]
        private readonly IList<ITinnitusPresetDerializationCompletionNotifier> _tinnitusPresetDerializationCompletionNotifiers;
#pragma warning restore 649

        /// <summary>
        /// Handlers are attached once, after injection; nothing here detaches them.
        /// </summary>
        public void OnDependenciesResolved()
        {
            foreach (var tinnitusPresetDerializationCompletionNotifier
                in _tinnitusPresetDerializationCompletionNotifiers)
            {
                tinnitusPresetDerializationCompletionNotifier.DeserializationCompleted +=
                    NotifierDeserializationCompleted;
            }
        }
        #endregion
        /// <summary>
        /// Each finished preset deserialization triggers the correction for that preset only.
        /// </summary>
        private void NotifierDeserializationCompleted(
            object sender, TinnitusPresetDeserializedEventArgs e)
            => CorrectParameterValues(e.PresetIndex);
    }
}

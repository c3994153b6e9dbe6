/*
 * Supplies gain spectra, one per preset, for the multispectrum dictionary that the base class
 * fills. Each entry is the modeled response at one input level, in gain units. Dedicated music
 * presets get a flat Broadband100 spectrum instead. So does any hearing aid that has no modeling
 * service.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Framework.Utils;
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore
{
    public class ModelMultispectrumGainSpectrums : MultispectrumSpectrums, IModelSpectrums
    {
        public ModelMultispectrumGainSpectrums(IVirtualHearingAid vha, CouplerMode coupler, InputStimulusType stimulus, 
                                               int multicurveLevel, bool isCustomPresetLoaded) 
            : base(vha, coupler, stimulus, multicurveLevel, isCustomPresetLoaded) { }

        protected override Spectrum GetSpectrumForPreset(IVirtualHearingAid vha, CouplerMode coupler, InputStimulusType stimulus, 
                                                         int multispectrumLevel, int presetIndex)
        {
            if (PresetUtils.IsDedicatedMusicPreset(vha, presetIndex))
            {
                return new Spectrum(SpectrumDefinition.Broadband100);
            }

            var modelingService = vha.GetComponent<IModelingResponseService>();

            // A null component means this aid has no modeling service, so the broadband spectrum
            // still gives every preset key a value.
            if (modelingService == null) return new Spectrum(SpectrumDefinition.Broadband100);

            // Only the one level is requested, so the result is looked up by that same level;
            // LevelUnit.Gain is what sets this apart from the SPL output variant.
            var spectrums = modelingService.GetModeledResponse(presetIndex, new List<int> { multispectrumLevel }, coupler, LevelUnit.Gain, stimulus, false);

            return spectrums[multispectrumLevel];
        }
    }
}

/*
 * Supplies output spectra in SPL, one per preset, for the multispectrum dictionary that the base
 * class fills. Each spectrum comes from one modeling-service call at a single input level.
 * Dedicated music presets get a Broadband100 spectrum rather than a modeled one. So do aids
 * without a modeling service.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Framework.Utils;
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore
{
    public class ModelMultispectrumOutputSpectrums : MultispectrumSpectrums, IModelSpectrums
    {
        public ModelMultispectrumOutputSpectrums(IVirtualHearingAid vha, CouplerMode coupler, InputStimulusType stimulus, 
                                                 int multispectrumLevel, bool isCustomPresetLoaded) 
            : base(vha, coupler, stimulus, multispectrumLevel, isCustomPresetLoaded){ }

        protected override Spectrum GetSpectrumForPreset(IVirtualHearingAid vha, CouplerMode coupler, InputStimulusType stimulus, 
                                                         int multispectrumLevel, int presetIndex)
        {
            if (PresetUtils.IsDedicatedMusicPreset(vha, presetIndex))
            {
                return new Spectrum(SpectrumDefinition.Broadband100);
            }

            var modelingService = vha.GetComponent<IModelingResponseService>();

            // GetComponent returning null means there is no modeling service, so the broadband
            // spectrum still keeps a value under this preset key.
            if (modelingService == null) return new Spectrum(SpectrumDefinition.Broadband100);

            // LevelUnit.SPL makes this the output counterpart of the gain variant, and the false
            // flag is passed the same way in both.
            var spectrums = modelingService.GetModeledResponse(presetIndex, new List<int> { multispectrumLevel }, coupler, LevelUnit.SPL, stimulus, false);

            // Looked up by the single level requested above.
            return spectrums[multispectrumLevel];
        }
    }
}

/*
 * Builds a dictionary that maps each preset index to its spectrum, all at construction time.
 * Subclasses decide how each preset's spectrum is computed. The constructor first checks the input
 * level. It then fills an entry for every fitting preset. When a custom preset is loaded, it also
 * fills the first mobile preset.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore
{
    public abstract class MultispectrumSpectrums : Dictionary<int, Spectrum>
    {
        /// <summary>
        /// Called from the base constructor before any derived constructor body runs, so overrides
        /// should work only from their arguments.
        /// </summary>
        protected abstract Spectrum GetSpectrumForPreset(IVirtualHearingAid vha, CouplerMode coupler, InputStimulusType stimulus, 
                                                         int multispectrumLevel, int presetIndex);

        protected MultispectrumSpectrums(IVirtualHearingAid vha, CouplerMode coupler, InputStimulusType stimulus, 
                                         int multispectrumLevel, bool isCustomPresetLoaded)
        {
            CommonFittingDataFunctions.VerifyInputLevel(multispectrumLevel);

            foreach (var presetIndex in vha.PresetConfiguration.FittingPresets)
            {
                Add(presetIndex, GetSpectrumForPreset(vha, coupler, stimulus, multispectrumLevel, presetIndex));
            }

            if (isCustomPresetLoaded)
            {
                // Dictionary.Add throws if this mobile preset index already appears among the
                // fitting presets.
                Add(vha.PresetConfiguration.MobilePresets.First(), GetSpectrumForPreset(vha, coupler, stimulus, multispectrumLevel,
                                                                                        vha.PresetConfiguration.MobilePresets.First()));
            }
        }
    }
}

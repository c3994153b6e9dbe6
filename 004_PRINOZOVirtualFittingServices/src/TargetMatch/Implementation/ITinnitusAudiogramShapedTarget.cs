using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// Gives the tinnitus noise levels per band that the patient's audiogram shapes.
    /// </summary>
    public interface ITinnitusAudiogramShapedTarget
    {
        IReadOnlyList<double> GetStimulusLevelsInDecibelsSpl(ITinnitusFeaturePreset tinnitusFeaturePreset, AudiogramSpectrum audiogram, bool applyTargetMatchOffset);
    }
}

/*
 * Gives every tinnitus band the same white-noise stimulus level. The input level is raised by a
 * fixed correction and then reduced by the share taken by each band.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    public class TinnitusWhiteNoiseTarget
    {
        public static IReadOnlyList<double> GetStimulusLevelsInDecibelsSpl(double inputLeveldBSPL, ITinnitusFeaturePreset featurePreset, IAcousticOptionsFeature acousticOptionsFeature)
        {
            int numberOfBands = featurePreset.Bands.Count;
            // The correction is 20 dB when the acoustic options report open, and 10 dB otherwise.
            int inputLevelCorrection = acousticOptionsFeature.IsOpen(true) ? 20 : 10;
            // This spreads the level over the bands. With 4 bands it is 10·log10(4) ≈ 6.02, so an
            // open fit at 60 dB SPL gives 60 + 20 − 6.02 = 73.98 for each band. With zero bands
            // the result is an empty list.
            double outputFullDbOfBand = 10.0 * Math.Log10(numberOfBands);
            return Enumerable.Repeat(inputLeveldBSPL + inputLevelCorrection - outputFullDbOfBand, numberOfBands).AsReadOnlyList();
        }
    }
}

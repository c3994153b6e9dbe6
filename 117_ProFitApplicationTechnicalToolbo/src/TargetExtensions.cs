/*
 * Builds labelled spectrum calculations from a hearing target. Soft, moderate and loud each wrap
 * that category's third-octave output spectrum, while the maximum target is resampled onto the
 * loud spectrum's frequencies.
 */
using System;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox
{
    public static class TargetExtensions
    {
        public static SpectrumCalculation SoftTargetCalculation(this ITarget target)
        {
            return CreateCalculation(target, InputLevelCategory.Soft);
        }

        public static SpectrumCalculation LoudTargetCalculation(this ITarget target)
        {
            return CreateCalculation(target, InputLevelCategory.Loud);
        }

        public static SpectrumCalculation ModerateTargetCalculation(this ITarget target)
        {
            return CreateCalculation(target, InputLevelCategory.Moderate);
        }

        public static SpectrumCalculation MaxTargetCalculation(this ITarget target)
        {
            Spectrum maxTargetOutput = target.GetMaxTargetAdjustedForDSLv5();
            Spectrum loudTargetOutput = target[InputLevelCategory.Loud].GetOutputSpectrum(Bandwidth.ThirdOctave);

            // Resampling onto the loud output's keys gives the max curve the same frequency points
            // as the loud target. Values between points are interpolated linearly, and those past
            // the ends use AverageOfLastTwo extrapolation.
            return new SpectrumCalculation(maxTargetOutput.AdaptWithInterpolation(new SpectrumDefinition(loudTargetOutput.Keys), InterpolationAlgorithm.Linear, ExtrapolationMethod.AverageOfLastTwo),
                "Max Target");
        }

        private static SpectrumCalculation CreateCalculation(ITarget target, InputLevelCategory category)
        {
            // The label is the category's enum name followed by " Target", so Moderate gives
            // "Moderate Target".
            return new SpectrumCalculation(target[category].GetOutputSpectrum(Bandwidth.ThirdOctave), FormattableString.Invariant($"{category} Target"));
        }
    }
}

/*
 * Resamples an audiogram spectrum onto the frequency grid of AudiogramSpectrum.SpectrumDefinition
 * by interpolation, and throws when the input is null.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Simplest implementation of the converter to go through 
    /// </summary>
    public class InterpolatingAudiogramSpectrumConverter : IAudiogramSpectrumConverter
    {
        /// <summary>
        /// The input spectrum is not changed; the result is the spectrum returned by
        /// AdaptWithInterpolation.
        /// </summary>
        public Spectrum ToSpectrum(Spectrum audiogramSpectrum)
        {
            return audiogramSpectrum.ThrowIfNull(nameof(audiogramSpectrum)).AdaptWithInterpolation(AudiogramSpectrum.SpectrumDefinition);
        }
    }
}

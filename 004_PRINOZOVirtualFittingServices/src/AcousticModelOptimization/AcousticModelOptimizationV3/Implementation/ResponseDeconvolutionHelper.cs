using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation
{
    /// <summary>
    /// Takes a known stimulus out of a recorded response: the impulse response is the inverse transform of the
    /// response's spectrum divided by the stimulus' spectrum (a bin where the stimulus carries no energy gives 0).
    /// </summary>
    public static class ResponseDeconvolutionHelper
    {
        /// <summary>Returns as many impulse response samples as the stimulus and response hold.</summary>
        public static IReadOnlyList<double> DeconvolveImpulseResponse(IReadOnlyList<double> stimulus, IReadOnlyList<double> response)
        {
            if (stimulus.Count != response.Count)
            {
                throw new ArgumentException($"The stimulus ({stimulus.Count} samples) and the response ({response.Count} samples) must be of one length.");
            }

            var stimulusSpectrum = stimulus.Select(s => new Complex(s, 0)).ToArray();
            var responseSpectrum = response.Select(r => new Complex(r, 0)).ToArray();
            Fourier.Forward(stimulusSpectrum, FourierOptions.Matlab);
            Fourier.Forward(responseSpectrum, FourierOptions.Matlab);

            var transfer = responseSpectrum.Select((r, i) => stimulusSpectrum[i] == Complex.Zero ? Complex.Zero : r / stimulusSpectrum[i]).ToArray();
            Fourier.Inverse(transfer, FourierOptions.Matlab);

            return transfer.Select(c => c.Real).ToArray();
        }

        /// <summary>
        /// The frequencies (Hz) of <paramref name="count"/> one-sided bins of a transform twice that long, as the
        /// model prediction zero-pads the impulse response: bin k is at k * sampleRate / (2 * count).
        /// </summary>
        public static IEnumerable<double> GetDeconvolutionFrequencySet(int count, int sampleRate)
        {
            return Enumerable.Range(0, count).Select(k => (double)k * sampleRate / (2d * count));
        }
    }
}

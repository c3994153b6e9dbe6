/*
 * Turns a fixed set of real-ear SPL targets for sinusoids, keyed by integer, into insertion-gain
 * targets for speech. The constructor only null-checks and stores its three inputs. Each call to
 * GetInsertionGainTargets asks the converter factory for a new converter built from the stored
 * targets and interpolator factory, then hands it the requested output levels and spectrum
 * definition.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    ///  Native Elroto target that can be used to create the target from a set of RealE pressures for sinusoids.
    /// </summary>
    public class ElrotoTarget : IElrotoTarget
    {
        /// <summary>
        /// The class only reads this dictionary and passes it unchanged to every converter it
        /// creates.
        /// </summary>
        private readonly IReadOnlyDictionary<int, Spectrum> _sinusoidRealEarSplTargets;

        private readonly IInterpolatorFactory _interpolatorFactory;

        private readonly ITargetSinusoidToSpeechConverterFactory _sinusoidToSpeechConverterFactory;

        public ElrotoTarget(IReadOnlyDictionary<int, Spectrum> sinusoidRealEarSplTargets, IInterpolatorFactory interpolatorFactory, ITargetSinusoidToSpeechConverterFactory sinusoidToSpeechConverterFactory)
        {
            sinusoidRealEarSplTargets.ThrowIfNull(nameof(sinusoidRealEarSplTargets));
            interpolatorFactory.ThrowIfNull(nameof(interpolatorFactory));
            sinusoidToSpeechConverterFactory.ThrowIfNull(nameof(sinusoidToSpeechConverterFactory));

            _sinusoidRealEarSplTargets = sinusoidRealEarSplTargets;
            _interpolatorFactory = interpolatorFactory;
            _sinusoidToSpeechConverterFactory = sinusoidToSpeechConverterFactory;
        }

        public IReadOnlyDictionary<int, Spectrum> GetInsertionGainTargets(
            IReadOnlyList<int> outputLevels,
            SpectrumDefinition outputSpectrumDefinition)
        {
            outputLevels.ThrowIfNull(nameof(outputLevels));
            outputSpectrumDefinition.ThrowIfNull(nameof(outputSpectrumDefinition));

            // A new converter is created on every call, so nothing from an earlier call is reused
            // here.
            var sinusoidToSpeechConverter =
                _sinusoidToSpeechConverterFactory.CreateTargetConverter(_sinusoidRealEarSplTargets, _interpolatorFactory);
            return sinusoidToSpeechConverter.GetRealEarInsertionGainSpeechTargets(outputLevels, outputSpectrumDefinition);
        }
    }
}

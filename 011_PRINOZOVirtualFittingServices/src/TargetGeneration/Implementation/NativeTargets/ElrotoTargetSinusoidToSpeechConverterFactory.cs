/*
 * Creates an ElrotoTargetSinusoidToSpeechConverter from sinusoid targets and an interpolator
 * factory, running the same null checks as the converter's constructor before passing both
 * through.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class ElrotoTargetSinusoidToSpeechConverterFactory : ITargetSinusoidToSpeechConverterFactory
    {
        /// <summary>
        /// Each call returns a new converter, and nothing is shared between calls.
        /// </summary>
        public ITargetSinusoidToSpeechConverter CreateTargetConverter(IReadOnlyDictionary<int, Spectrum> sinusoidTargets,
            IInterpolatorFactory interpolatorFactory)
        {
            sinusoidTargets.ThrowIfNull(nameof(sinusoidTargets));
            interpolatorFactory.ThrowIfNull(nameof(interpolatorFactory));
            return new ElrotoTargetSinusoidToSpeechConverter(sinusoidTargets, interpolatorFactory);
        }
    }
}

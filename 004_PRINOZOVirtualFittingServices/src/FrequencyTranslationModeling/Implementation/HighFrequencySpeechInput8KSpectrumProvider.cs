/*
 * Supplies one shared spectrum provider that passes three static tables (reference levels, a
 * spectrum definition and modeled speech-input spectra keyed by
 * ModeledHighFrequencySpeechInputSpectrumKey) to its base class and sets its upper cutoff
 * frequency to 5750.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

#pragma warning disable SA1633 // File must have header.

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Implementation
{
    public partial class HighFrequencySpeechInput8KSpectrumProvider
        : HighFrequencySpeechInputSpectrumProviderBase
    {
        #region "Singleton support"

        private static HighFrequencySpeechInput8KSpectrumProvider _common;

        public static HighFrequencySpeechInput8KSpectrumProvider Common
        {
            get
            {
                return ThreadSafe.LazyInit(ref _common, () => new HighFrequencySpeechInput8KSpectrumProvider());
            }
        }

        #endregion Singleton support

        private static readonly SpectrumDefinition spectrumDefinition;
        private static readonly double[] referenceLevels;

        private static IReadOnlyDictionary<ModeledHighFrequencySpeechInputSpectrumKey, Spectrum> highFrequencySpeechInputModeledData;

        /// <summary>
        /// Being private, the constructor leaves Common as the only way for outside callers to get
        /// an instance, and the static fields are read when that instance is built.
        /// </summary>
        private HighFrequencySpeechInput8KSpectrumProvider()
            : base(referenceLevels, spectrumDefinition, highFrequencySpeechInputModeledData)
        {
        }

        public override double UpperCutoffFrequency => 5750D;
    }
}

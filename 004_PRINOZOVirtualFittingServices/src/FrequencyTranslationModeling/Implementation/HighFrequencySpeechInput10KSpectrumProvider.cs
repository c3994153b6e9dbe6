using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Implementation
{
    /// <summary>
    /// Provider for High Frequency Speech modeled data for high end receiver.
    /// </summary>
    public partial class HighFrequencySpeechInput10KSpectrumProvider : HighFrequencySpeechInputSpectrumProviderBase
    {
        #region Private Fields
        /// <summary>
        /// Backing field for Common; stays null until first read, then ThreadSafe.LazyInit stores
        /// the one shared instance here.
        /// </summary>
        private static HighFrequencySpeechInput10KSpectrumProvider _common;

        /// <summary>
        /// Never assigned in this part of the class; the constructor passes whatever value it holds
        /// when Common is first read to the base provider.
        /// </summary>
        private static readonly SpectrumDefinition spectrumDefinition;

        private static readonly double[] referenceLevels;

        /// <summary>
        /// Modeled spectra keyed by ModeledHighFrequencySpeechInputSpectrumKey; handed to the base
        /// constructor as is, so its value when Common is first read is what every caller shares.
        /// </summary>
        private static IReadOnlyDictionary<ModeledHighFrequencySpeechInputSpectrumKey, Spectrum> highFrequencySpeechInputModeledData;
        #endregion private Fields

        #region public Properties
        /// <summary>
        /// Gets Common and shared instance of modeled file provider.
        /// </summary>
        public static HighFrequencySpeechInput10KSpectrumProvider Common => ThreadSafe.LazyInit(ref _common, () => new HighFrequencySpeechInput10KSpectrumProvider());

        /// <summary>
        /// Gets data for upper cutoff frequency.
        /// </summary>
        public override double UpperCutoffFrequency => 7187.5;
        #endregion public Properties

        #region Private Constructor
        /// <summary>
        /// Private constructor.
        /// Private due to singleton nature of this class.
        /// </summary>
        private HighFrequencySpeechInput10KSpectrumProvider() : base(referenceLevels, spectrumDefinition, highFrequencySpeechInputModeledData)
        {
        }
        #endregion Private Constructor
    }
}

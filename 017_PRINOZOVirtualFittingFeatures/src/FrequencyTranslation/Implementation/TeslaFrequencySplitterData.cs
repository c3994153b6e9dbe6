/*
 * Holds a shared splitter data instance whose translation table maps each splitting frequency to a
 * fixed list of nine gain values.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using static PRINOZO.VirtualFitting.Features.FrequencyTranslation.SplittingFrequency;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
    public class TeslaFrequencySplitterData : IFrequencySplitterData
    {
        private static TeslaFrequencySplitterData _common;

        #region Properties

        /// <summary>
        /// Lazily creates one shared instance on first access and returns that same instance
        /// afterwards.
        /// </summary>
        public static TeslaFrequencySplitterData Common => ThreadSafe.LazyInit(ref _common, () => new TeslaFrequencySplitterData());

        public IReadOnlyDictionary<SplittingFrequency, IReadOnlyList<double>> TranslationDictionary { get; private set; }

        public int FilterGainsIndex => 4;

        #endregion

        public TeslaFrequencySplitterData()
        {
            // Each splitting frequency maps to exactly nine values, and the table is set only here
            // despite the private setter.
            TranslationDictionary =
                new Dictionary<SplittingFrequency, IReadOnlyList<double>>
                {
                    {
                        At2500Hz,
                        new List<double> { -60, -40, -40, -30, -3, 0, 0, 0, 0 }
                    },
                    {
                        At3000Hz,
                        new List<double> { -60, -40, -40, -40, -20, -3, 0, 0, 0 }
                    }
                };
        }
    }
}

/*
 * Chooses seven bandwidth parameter sets from a fixed table of thirty to match an air-conduction
 * threshold audiogram. GetBandwidthParameterSetValues makes two estimates: a corner frequency,
 * taken at the first steep rise between neighbouring points, and the first frequency whose
 * resampled threshold reaches 70. It blends them into one frequency and looks for the highest
 * table key whose Target4kFrequency lies below that blend. It clamps that key to 5..24 and hands
 * it to PickFittingSettings, which collects entries two keys apart around it in a fixed order. The
 * 50 Hz resampling grid is built on first use and then cached in a static field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
    /// <summary>
    /// Provides the matching position for an air conduction threshold to be used to set the BandwidthParameterSet.
    /// </summary>
    public class BandwidthParameterSetPositionsProvider : IBandwidthParameterSetPositionsProvider
    {
        /// <summary>
        /// These are fallbacks for when no grid point reaches 70 or no steep step is found. When
        /// both are used, the corner (8000) lies above the 70 dB point (4000), so the caller takes
        /// its default index.
        /// </summary>
        private const int Default70dBFrequency = 4000;
        private const int DefaultCornerFrequency = 8000;
        /// <summary>
        /// Serves both as the smallest estimate in hertz that the caller accepts and as the step of
        /// the resampling grid.
        /// </summary>
        private const int LowLimit = 50;
        /// <summary>
        /// Has a zero key and a zero value. FirstOrDefault yields this when no point qualifies. A
        /// real match can never equal it, because a match's value is at least 70.
        /// </summary>
        private static readonly KeyValuePair<int, double> DefaultSpectrumPoint = new KeyValuePair<int, double>();
        /// <summary>
        /// Weight given to the larger estimate in the blend; the smaller estimate gets the
        /// remaining two thirds.
        /// </summary>
        private const double Alpha = 1/3d;
        private static SpectrumDefinition _broadband50HzSpectrumDefinition = null;

        /// <summary>
        /// All possible fitting settings for bandwidth.
        /// </summary>
        private static readonly Dictionary<int, BandwidthParameterSet> AllBandwidthParameterSets = new Dictionary<int, BandwidthParameterSet>
        {
            {1, new BandwidthParameterSet(0, 6.5, SplittingFrequency.At2500Hz, 615)},
            {2, new BandwidthParameterSet(0, 5.7, SplittingFrequency.At2500Hz, 702)},
            {3, new BandwidthParameterSet(0, 4.4, SplittingFrequency.At2500Hz, 909)},
            {4, new BandwidthParameterSet(100, 5.7, SplittingFrequency.At2500Hz, 784)},
            {5, new BandwidthParameterSet(100, 4.4, SplittingFrequency.At2500Hz, 986)},
            {6, new BandwidthParameterSet(200, 5.7, SplittingFrequency.At2500Hz, 867)},
            {7, new BandwidthParameterSet(200, 4.5, SplittingFrequency.At2500Hz, 1044)},
            {8, new BandwidthParameterSet(300, 5.8, SplittingFrequency.At2500Hz, 938)},
            {9, new BandwidthParameterSet(300, 4.5, SplittingFrequency.At2500Hz, 1122)},
            {10, new BandwidthParameterSet(400, 5.8, SplittingFrequency.At2500Hz, 1021)},
            {11, new BandwidthParameterSet(400, 4.5, SplittingFrequency.At2500Hz, 1200)},
            {12, new BandwidthParameterSet(500, 5.8, SplittingFrequency.At2500Hz, 1103)},
            {13, new BandwidthParameterSet(500, 4.5, SplittingFrequency.At2500Hz, 1278)},
            {14, new BandwidthParameterSet(600, 5.8, SplittingFrequency.At2500Hz, 1186)},
            {15, new BandwidthParameterSet(600, 4.6, SplittingFrequency.At2500Hz, 1339)},
            {16, new BandwidthParameterSet(700, 5.9, SplittingFrequency.At2500Hz, 1259)},
            {17, new BandwidthParameterSet(700, 4.6, SplittingFrequency.At2500Hz, 1417)},
            {18, new BandwidthParameterSet(800, 5.8, SplittingFrequency.At2500Hz, 1352)},
            {19, new BandwidthParameterSet(800, 4.5, SplittingFrequency.At2500Hz, 1511)},
            {20, new BandwidthParameterSet(900, 5.5, SplittingFrequency.At2500Hz, 1464)},
            {21, new BandwidthParameterSet(1000, 6.3, SplittingFrequency.At2500Hz, 1476)},
            {22, new BandwidthParameterSet(1000, 5.0, SplittingFrequency.At2500Hz, 1600)},
            {23, new BandwidthParameterSet(1100, 5.7, SplittingFrequency.At2500Hz, 1609)},
            {24, new BandwidthParameterSet(1200, 6.0, SplittingFrequency.At2500Hz, 1667)},
            {25, new BandwidthParameterSet(1300, 6.0, SplittingFrequency.At2500Hz, 1750)},
            {26, new BandwidthParameterSet(1400, 5.7, SplittingFrequency.At3000Hz, 1856)},
            {27, new BandwidthParameterSet(1500, 6.1, SplittingFrequency.At3000Hz, 1910)},
            {28, new BandwidthParameterSet(1600, 6.4, SplittingFrequency.At3000Hz, 1975)},
            {29, new BandwidthParameterSet(1600, 5.9, SplittingFrequency.At3000Hz, 2007)},
            {30, new BandwidthParameterSet(1800, 5.7, SplittingFrequency.At3000Hz, 2186)}
        };
        
        private static SpectrumDefinition Broadband50HzSpectrumDefinition
        {
            get
            {
                // Built once, on first access, as points from the first to the last Audiogram11
                // frequency in 50 Hz steps. Integer division drops any remainder: a range of, say,
                // 125 to 8000 Hz gives 7875/50+1 = 158 points, ending at 7975 Hz.
                if (_broadband50HzSpectrumDefinition == null)
                {
                    var stepsize = LowLimit;
                    var firstFrequency = SpectrumDefinition.Audiogram11.Frequencies.First();

                    var numberOfSteps = (SpectrumDefinition.Audiogram11.Frequencies.Last() - firstFrequency) / stepsize + 1;
                    _broadband50HzSpectrumDefinition = SpectrumDefinition.Create(Enumerable.Range(0, numberOfSteps).Select(ix => (ix * stepsize) + firstFrequency));
                }

                return _broadband50HzSpectrumDefinition;
            }
        }
        
        /// <summary>
        /// Get the bandwidth parameter sets that fit the given thresholds.
        /// </summary>
        /// <param name="airConductionThresholdSpectrum">The spectrum containing the stimulus thresholds of the different audiogram points.</param>
        /// <returns>The fitting bandwidth parameter sets.</returns>
        public BandwidthParameterSet[] GetBandwidthParameterSetValues(AudiogramSpectrum airConductionThresholdSpectrum)
        {
            airConductionThresholdSpectrum.ThrowIfNull(nameof(airConductionThresholdSpectrum));

            // -1 means that no table entry matched; only the clamp further down lifts it to 5.
            var fittingParameterDefaultIndex = -1;

            var cornerFrequency = EstimateCornerFrequency(airConductionThresholdSpectrum);

            var frequencyAt70dBHearingLoss = Estimate70dBPoint(airConductionThresholdSpectrum);

            // Default branch: an estimate below 50 Hz, or a corner above the 70 dB point, gives
            // index Count - 6 = 24, the highest index the clamp allows.
            if (cornerFrequency < LowLimit || frequencyAt70dBHearingLoss < LowLimit || cornerFrequency > frequencyAt70dBHearingLoss)
            {
                fittingParameterDefaultIndex = AllBandwidthParameterSets.Count - 6;
            }
            else
            {
                // In this branch the corner is never above the 70 dB point, so Min gives the
                // corner and Max gives the 70 dB point. Example: a corner of 1000 Hz and a 70 dB
                // point of 2500 Hz blend to 2/3*1000 + 1/3*2500 = 1500 Hz.
                var smallestFrequency = Math.Min(cornerFrequency, frequencyAt70dBHearingLoss);
                var largestFrequency = Math.Max(cornerFrequency, frequencyAt70dBHearingLoss);
                var frequencyIn1KTo3KRange = 2.0 / 3.0 * smallestFrequency + Alpha * largestFrequency;

                // Scans downward from the top key and keeps the first hit. The targets do not rise
                // strictly: key 19 has 1511 and key 20 has 1464. For a 1500 Hz blend, keys 30 to
                // 22 are too high and key 21 (1476) is chosen. A blend at or below 615 matches
                // nothing and leaves the index at -1.
                for (var i = AllBandwidthParameterSets.Count; i >= 1; i--)
                {
                    if (AllBandwidthParameterSets[i].Target4kFrequency < frequencyIn1KTo3KRange)
                    {
                        fittingParameterDefaultIndex = i;
                        break;
                    }
                }
            }

            // Clamping to 5..24 lets the bounds check in PickFittingSettings pass and keeps every
            // key it reads within 1..30.
            fittingParameterDefaultIndex = Math.Max(fittingParameterDefaultIndex, 5);
            fittingParameterDefaultIndex = Math.Min(fittingParameterDefaultIndex, AllBandwidthParameterSets.Count - 6);
            
            return PickFittingSettings(fittingParameterDefaultIndex);
        }

        /// <summary>
        /// Returns the first 50 Hz grid frequency whose threshold, after Akima-spline interpolation
        /// and quadratic extrapolation, is 70 or more. Returns 4000 when the spectrum has no
        /// response points or when no grid point reaches 70.
        /// </summary>
        private static int Estimate70dBPoint(AudiogramSpectrum airConductionThresholdSpectrum)
        {
            var frequencyAt70DbHearingLoss = Default70dBFrequency;

            // The response-only spectrum is used only to confirm that some response point exists;
            // the resampling below works on the full spectrum.
            var broadBand50HzAudiogram = airConductionThresholdSpectrum?.ToSpectrumExcludingNoResponsePoints();
            if (broadBand50HzAudiogram?.Count > 0)
            {
                var broadBand50HzSpectrum = airConductionThresholdSpectrum.ToSpectrum();

                var resampledToBroadBand50HzSpectrum = broadBand50HzSpectrum.AdaptWithInterpolation(Broadband50HzSpectrumDefinition, InterpolationAlgorithm.AkimaSpline, ExtrapolationMethod.Quadratic);

                var firstPointWith70dBThresholdOrMore = resampledToBroadBand50HzSpectrum.FirstOrDefault(kvp => kvp.Value >= 70);

                if (!firstPointWith70dBThresholdOrMore.Equals(DefaultSpectrumPoint))
                {
                    frequencyAt70DbHearingLoss = firstPointWith70dBThresholdOrMore.Key;
                }
            }

            return frequencyAt70DbHearingLoss;
        }

        /// <summary>
        /// Returns the first frequency f whose step to the next point satisfies (f / step) *
        /// threshold rise &gt;= 25, where f / step is integer division. Otherwise it returns 8000,
        /// and it also returns 8000 for a null, empty or single-point spectrum.
        /// </summary>
        private static int EstimateCornerFrequency(AudiogramSpectrum airConductionThresholdSpectrumm)
        {
            if (airConductionThresholdSpectrumm?.Count > 0)
            {
                var frequencies = airConductionThresholdSpectrumm.Frequencies.ToArray();

                for (var i = 0; i < frequencies.Length-1; i++)
                {
                    var stepSize = frequencies[i + 1] - frequencies[i];

                    // Examples of the factor: 1000 to 2000 Hz gives 1000/1000 = 1, so the rise
                    // must reach 25. 2000 to 3000 Hz gives 2, so a rise of 12.5 is enough. 750 to
                    // 1000 Hz gives 750/250 = 3.
                    if ((frequencies[i]/stepSize) * (airConductionThresholdSpectrumm[frequencies[i + 1]].Value - airConductionThresholdSpectrumm[frequencies[i]].Value) >= 25)
                    {
                        return frequencies[i];
                    }
                }
            }

            return DefaultCornerFrequency;
        }

        /// <summary>
        /// Let d be firstFitIndex, or the next key when that set's warping ratio is below 5.7. The
        /// result holds seven sets in this order: keys d+6, d+4, d+2 and d re-split at 3000 Hz,
        /// then the stored set at firstFitIndex, then keys d-2 and d-4 unchanged.
        /// </summary>
        private static BandwidthParameterSet[] PickFittingSettings(int firstFitIndex)
        {
            const int LeftHandSideMinimum = 5;

            // The allowed range runs from 5 up to the last key the dictionary enumerates minus 6.
            int maximumIndex = AllBandwidthParameterSets.Keys.Last();
            const int RightHandSideMaximum = 6;
            firstFitIndex.ThrowIfOutOfBounds(nameof(firstFitIndex), LeftHandSideMinimum, maximumIndex-RightHandSideMaximum);

            var fittings = new List<BandwidthParameterSet>();

            var itcIndex = firstFitIndex;
            var itcPamSettings = AllBandwidthParameterSets[itcIndex];
            fittings.Add(itcPamSettings);

            // Increase warp ratio, if warpRatio lower than 5.7 (i.e. axis2/3)
            if (itcPamSettings.WarpingRatio < 5.7)
            {
                // Key 22 (ratio 5.0) moves d to 23, which yields keys 29, 27, 25 and 23 at 3000
                // Hz, then 22, 21 and 19. Key 24 (ratio 6.0) never moves, so d+6 is at most 30.
                // Key 5 moves to 6, so d-4 is at least 2.
                itcIndex++;
                itcPamSettings = AllBandwidthParameterSets[itcIndex];
            }

            itcPamSettings = itcPamSettings.Copy(SplittingFrequency.At3000Hz);
            // Inserting at the front places each higher key ahead of the sets added before it.
            fittings.Insert(0, itcPamSettings);

            var fittingParameterDefaultIndex = itcIndex;

            itcIndex = fittingParameterDefaultIndex + 2;
            itcPamSettings = AllBandwidthParameterSets[itcIndex].Copy(SplittingFrequency.At3000Hz);
            fittings.Insert(0, itcPamSettings);

            itcIndex = itcIndex + 2;
            itcPamSettings = AllBandwidthParameterSets[itcIndex].Copy(SplittingFrequency.At3000Hz);
            fittings.Insert(0, itcPamSettings);

            itcIndex = itcIndex + 2;
            itcPamSettings = AllBandwidthParameterSets[itcIndex].Copy(SplittingFrequency.At3000Hz);
            fittings.Insert(0, itcPamSettings);

            itcIndex = fittingParameterDefaultIndex - 2;
            itcPamSettings = AllBandwidthParameterSets[itcIndex];
            fittings.Add(itcPamSettings);

            itcIndex = itcIndex - 2;
            itcPamSettings = AllBandwidthParameterSets[itcIndex];
            fittings.Add(itcPamSettings);

            return fittings.ToArray();
        }
    }
}

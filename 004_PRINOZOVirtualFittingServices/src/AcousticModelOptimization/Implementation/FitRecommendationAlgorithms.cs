/*
 * Classifies how an earbud sits by comparing a predicted vent-out spectrum with a nominal one.
 * Leak detection runs a magnitude test over 100–400 Hz and a slope test over 100–1000 Hz, and the
 * slope verdict wins whenever it is not null. Wear detection finds where each spectrum's slope
 * first turns negative and flags the predicted one if that point lies too far above the nominal
 * one. Both rely on one helper that turns a decibel spectrum into dB-per-decade slopes between
 * neighbouring points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation
{

    /// <summary>
    /// Methods for determining what fitting recommendation to generate (if any).
    /// </summary>
    public class LeakDetectionAlgorithm : ILeakDetectionAlgorithm
    {
        public LeakDetectionResult EvaluateLeakDetection(Spectrum predictedVentOut, Spectrum nominalVentOut, LeakDetectionEarbudCondition earbudCondition)
        {
            // Both spectra must share one definition so that an index means the same frequency in
            // each.
            if (!(Equals(predictedVentOut.Definition, nominalVentOut.Definition))) { throw new ArgumentException("Predicted and nominal vent out spectrum definitions must match."); }
            if (predictedVentOut.Count < 2) { throw new ArgumentException("Spectra must have at least two values to process"); }

            var magnitudeResult = MagnitudeBasedAnalysis(predictedVentOut, nominalVentOut, earbudCondition);
            var slopeResult = SlopeBasedAnalysis(predictedVentOut, nominalVentOut, earbudCondition);

            // The slope verdict takes precedence; when both analyses return null, the result is
            // the enum's default value.
            return slopeResult ?? magnitudeResult.GetValueOrDefault();
        }

        private static LeakDetectionResult? MagnitudeBasedAnalysis(Spectrum predictedVentOut, Spectrum nominalVentOut, LeakDetectionEarbudCondition earbudCondition)
        {
            const double HzLow  = 100;
            const double HzHigh = 400;

            // Takes the mean of predicted minus nominal over the points from 100 to 400 Hz
            // inclusive; Average throws if no point falls in that band.
            var average =
                    predictedVentOut
                       .Frequencies
                       .IndexesWhere(frequency => frequency >= HzLow && frequency <= HzHigh)
                       .ToArray()
                       .Select(idx => predictedVentOut.ValuesList[idx] - nominalVentOut.ValuesList[idx])
                       .Average();

            // An average of 25 gives MoreOccludedIgnore when the fully occluded bud flag is set
            // and MoreOccluded otherwise. Below -15 maps to NotInTheEar or MoreOpen in the same
            // way, and anything from -15 to 20 inclusive yields null.
            return average switch
                   {
                           > 20.0 when earbudCondition.HasFlag(LeakDetectionEarbudCondition.FullyOccludedBudSelected) => LeakDetectionResult.MoreOccludedIgnore,
                           > 20.0                                                                                     => LeakDetectionResult.MoreOccluded,
                           < -15.0 when earbudCondition.HasFlag(LeakDetectionEarbudCondition.OpenBudSelected)         => LeakDetectionResult.NotInTheEar,
                           < -15.0                                                                                    => LeakDetectionResult.MoreOpen,
                           _                                                                                          => null
                   };
        }

        private static LeakDetectionResult? SlopeBasedAnalysis(Spectrum predictedVentOut, Spectrum nominalVentOut, LeakDetectionEarbudCondition earbudCondition)
        {
            // Each slope spectrum has one point fewer than its input, with each slope stored at
            // the lower frequency of its pair.
            var predictedSlope = WearDetectionAlgorithm.EstimateDecibelsOverLogFrequencySlope(predictedVentOut);
            var nominalSlope = WearDetectionAlgorithm.EstimateDecibelsOverLogFrequencySlope(nominalVentOut);

            const double HzLow = 100;
            const double HzHigh = 1000;

            var indexes =
                    predictedVentOut
                       .Frequencies
                       .IndexesWhere(frequency => frequency >= HzLow && frequency <= HzHigh)
                       .Where(idx => idx < predictedSlope.Count)
                       .ToArray();

            var predictedAverageSlope =
                    indexes
                       .Select(idx => predictedSlope.ValuesList[idx])
                       .Average();

            var nominalAverageSlope =
                    indexes
                       .Select(idx => nominalSlope.ValuesList[idx])
                       .Average();
            
            // A negative difference means the predicted response falls faster than nominal. For
            // example, averages of -30 and -5 give -25, which is below -20, so the result is an
            // occluded one. Values from -20 to 10 inclusive yield null.
            var slopeDifference = predictedAverageSlope - nominalAverageSlope;

            return slopeDifference switch
                   {
                           < -20.0 when earbudCondition.HasFlag(LeakDetectionEarbudCondition.FullyOccludedBudSelected) => LeakDetectionResult.MoreOccludedIgnore,
                           < -20.0                                                                                     => LeakDetectionResult.MoreOccluded,
                           > 10.0 when earbudCondition.HasFlag(LeakDetectionEarbudCondition.OpenBudSelected)           => LeakDetectionResult.NotInTheEar,
                           > 10.0                                                                                      => LeakDetectionResult.MoreOpen,
                           _                                                                                           => null
                   };
        }
    }
    
    
    /// <summary>
    /// Methods for determining what fitting recommendation to generate (if any).
    /// </summary>
    public class WearDetectionAlgorithm : IWearDetectionAlgorithm
    {
        /// <summary>
        /// Margin, in the units of the spectrum definition, by which the predicted crossing may
        /// exceed the nominal one before the result becomes NotInTheEar.
        /// </summary>
        private const double ZeroCrossAboveNominalThreshold = 200;

        public WearDetectionResult EvaluateWearDetection(Spectrum predictedVentOut, Spectrum nominalOpenVentOut)
        {
            // Crossings are looked up on the definitions, so both spectra must share one.
            if (!(Equals(predictedVentOut.Definition, nominalOpenVentOut.Definition))) { throw new ArgumentException("Predicted and Nominal Vent out definitions must match."); }

            var predictedSlope = EstimateDecibelsOverLogFrequencySlope(predictedVentOut);
            var nominalSlope = EstimateDecibelsOverLogFrequencySlope(nominalOpenVentOut);

            // The crossing is the first slope point below zero; if the slope never goes negative,
            // an exception is thrown.
            if (!predictedSlope.Values.TryFindFirstIndexWhere(value => value < 0, out var predictedZeroCrossingIndex))
            {
                throw new ArgumentException("Could not find zero crossing for predicted values", nameof(predictedVentOut));
            }

            if (!nominalSlope.Values.TryFindFirstIndexWhere(value => value < 0, out var nominalZeroCrossingIndex))
            {
                throw new ArgumentException("Could not find zero crossing for nominal values", nameof(nominalOpenVentOut));
            }

            // With a nominal crossing at 800, a predicted crossing at 1000 gives Normal because
            // 1000 <= 800 + 200, while a predicted crossing at 1100 gives NotInTheEar.
            return predictedSlope.Definition[predictedZeroCrossingIndex] <= nominalSlope.Definition[nominalZeroCrossingIndex] + ZeroCrossAboveNominalThreshold
                           ? WearDetectionResult.Normal
                           : WearDetectionResult.NotInTheEar;
        }

        /// <summary>
        /// Each slope is the level change divided by the log10 frequency change between
        /// neighbouring points, stored at the lower frequency. For example, 60 dB at 100 Hz and 40
        /// dB at 1000 Hz give -20 / 1 = -20 at 100 Hz.
        /// </summary>
        internal static Spectrum EstimateDecibelsOverLogFrequencySlope(Spectrum decibelSpectrum)
        {
            if (decibelSpectrum.Count < 2) { throw new ArgumentException("Spectrum needs at least two values to calculate a slope"); }

            var levelDifferenceArray = ForwardDifferences(decibelSpectrum.Levels).ToArray();
            // Both difference arrays have Count - 1 entries, so the loop reads them in step.
            var logFrequencyDifferenceArray = ForwardDifferences(decibelSpectrum.Frequencies.Select(f => Math.Log10(f))).ToArray();
            var tones = new List<Tone>();

            for (var index = 0; index < levelDifferenceArray.Length; index++)
            {
                var levelDifference = levelDifferenceArray[index];
                var logFrequencyDifference = logFrequencyDifferenceArray[index];
                var slope = levelDifference / logFrequencyDifference;
                tones.Add(new Tone(decibelSpectrum.Tones[index].Frequency, slope));
            }
            

            return new Spectrum(tones);
        }

        /// <summary>
        /// Consider a sequence {x0 , x1, x2...}.
        /// Then produce sequence {x1-x0, x2-x1...}.
        /// Eg
        /// ForwardDifferences([1 4 9 16]) = [3 5 7]
        /// </summary>
        /// <param name="input">Sequence to produce consecutive differences.</param>
        internal static IEnumerable<double> ForwardDifferences(IEnumerable<double> input)
        {
            // The first element only primes previous, so an input of zero or one element yields
            // nothing; the differences are produced lazily as the result is enumerated.
            double? previous = null;
            foreach (var  current in input)
            {
                if (previous.HasValue)
                {
                    yield return current - previous.Value;
                }

                previous = current;
            }
        }
    }
}

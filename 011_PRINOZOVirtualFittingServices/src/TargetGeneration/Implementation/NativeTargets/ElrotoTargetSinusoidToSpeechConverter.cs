/*
 * Converts sinusoid insertion-gain spectra, keyed by input level, into speech gain spectra at
 * requested levels and output frequencies. The public method runs a fixed chain: overlap
 * correction of the input targets, then per-frequency gain-versus-input kneepoint curves, then
 * reading those curves at speech-corrected levels, then interpolation across log frequency onto
 * the output grid, then a 0.6 scale and a second overlap correction. One 50 dB speech spectrum
 * interpolator is built per call over log10 frequency. The kneepoint step and the level correction
 * both use it. Every interpolator comes from the injected factory, and the only state kept is the
 * two constructor arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using InputGainKneepoints = PRINOZO.VirtualFitting.ComponentFramework.Data.InputGainKneepoints;
using Kneepoint = PRINOZO.VirtualFitting.ComponentFramework.Data.Kneepoint;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    ///     This class transforms a set of sinusoid real ear insertion gain targets to a set of speech targets.
    ///     For each frequency it builds a gain versus input level curve from the sinusoid targets, adds a threshold
    ///     kneepoint and a speech level kneepoint, and then evaluates the curves at speech corrected input levels
    ///     for the requested output levels and frequencies.
    /// </summary>
    public class ElrotoTargetSinusoidToSpeechConverter : ITargetSinusoidToSpeechConverter
    {
        private readonly IInterpolatorFactory _interpolatorFactory;
        /// <summary>
        /// Keyed by sinusoid input level, with each spectrum indexed by frequency. Every spectrum
        /// is read at each frequency of the first entry's spectrum.
        /// </summary>
        private readonly IReadOnlyDictionary<int, Spectrum> _realEarGainSinusoidTargets;

        /// <summary>
        /// Keeps the dictionary reference itself, so changes made to it later are seen by later
        /// conversions.
        /// </summary>
        public ElrotoTargetSinusoidToSpeechConverter(IReadOnlyDictionary<int, Spectrum> realEarGainSinusoidTargets,
            IInterpolatorFactory interpolatorFactory)
        {
            realEarGainSinusoidTargets.ThrowIfNull(nameof(realEarGainSinusoidTargets));
            interpolatorFactory.ThrowIfNull(nameof(interpolatorFactory));
            _realEarGainSinusoidTargets = realEarGainSinusoidTargets;
            _interpolatorFactory = interpolatorFactory;
        }

        /// <summary>
        /// The first overlap correction needs at least three sinusoid entries. outputLevels becomes
        /// the key set of the result, and the final correction needs at least three of those levels
        /// and returns only the first three. Map hands each step the previous step's dictionary, so
        /// the chain order is the processing order.
        /// </summary>
        public IReadOnlyDictionary<int, Spectrum> GetRealEarInsertionGainSpeechTargets(IReadOnlyList<int> outputLevels,
            SpectrumDefinition outputSpectrumDefinition)
        {
            outputLevels.ThrowIfNull(nameof(outputLevels));
            outputSpectrumDefinition.ThrowIfNull(nameof(outputSpectrumDefinition));

            IInterpolator fiftyDbElrotoSpeechSpectrumInterpolator = GetFiftyDbElrotoSpeechSpectrumInterpolator();

            IReadOnlyDictionary<int, Spectrum> result = _realEarGainSinusoidTargets
                .Map(CorrectOverlappingTargets)
                .Map(overlapCorrectedResults => GetInputGainSpectrums(overlapCorrectedResults,
                    fiftyDbElrotoSpeechSpectrumInterpolator))
                .Map(inputGainSpectrums => GetRealEarInsertionGainSpeechSpectrums(inputGainSpectrums, outputLevels,
                    outputSpectrumDefinition, fiftyDbElrotoSpeechSpectrumInterpolator))
                .Map(ApplyCompetitiveTargetExperienceOffset)
                .Map(CorrectOverlappingTargets);

            return result;
        }

        /// <summary>
        /// Returns gain over log10 frequency, so callers must pass Math.Log10 of a frequency rather
        /// than the frequency itself. The 19 pairs are rebuilt on every conversion.
        /// </summary>
        private IInterpolator GetFiftyDbElrotoSpeechSpectrumInterpolator()
        {
            int[] discreteFrequencies = {160, 320, 480, 640, 800, 960, 1100, 1300, 1500, 1800, 2200, 2500, 2900, 3400, 3900, 4600, 5500, 6600, 7800};
            double[] gains = {42.18274443, 44.26959689, 44.13427658, 41.86249132, 37.73725478, 34.02263436, 31.14372589, 31.8229911, 29.6606388, 29.00059113, 27.61300495, 25.22658256, 25.2356819, 24.77529159, 23.48004038, 23.57497548, 23.26939488, 23.17740294, 22.46987569};
            Spectrum fiftyDbElrotoSpeechSpectrum = new Spectrum(gains, new SpectrumDefinition(discreteFrequencies));
            return discreteFrequencies
                .SelectToReadOnlyList(f => Math.Log10(f))
                .Map(logOfFrequencies => _interpolatorFactory.CreateInterpolator(logOfFrequencies, fiftyDbElrotoSpeechSpectrum.ValuesList));
        }

        /// <summary>
        /// The frequency set comes from the first target spectrum. First throws
        /// InvalidOperationException on an empty dictionary, but the preceding overlap correction
        /// already requires three entries.
        /// </summary>
        private IReadOnlyDictionary<int, InputGainKneepoints> GetInputGainSpectrums(IReadOnlyDictionary<int, Spectrum> sinusoidRealEarInsertionGainTargets,
            IInterpolator fiftyDbElrotoSpeechSpectrumInterpolator)
        {
            var inputGainSpectrums = new Dictionary<int, InputGainKneepoints>(_realEarGainSinusoidTargets.Count);

            KeyValuePair<int, Spectrum> firstTargetSet = sinusoidRealEarInsertionGainTargets.First();

            foreach (int frequency in firstTargetSet.Value.Keys.ToArray())
            {
                inputGainSpectrums.Add(frequency, CreateInputGainKneepointsForFrequency(frequency, sinusoidRealEarInsertionGainTargets, fiftyDbElrotoSpeechSpectrumInterpolator));
            }

            return inputGainSpectrums;
        }

        /// <summary>
        /// Points are keyed by input level in a SortedList, which keeps them ascending and throws
        /// on a repeated key, so each extra point is added only when its level is absent. Order
        /// matters: sinusoid points are collected, the threshold kneepoint is inserted, the lowest
        /// point is flattened, and only then is the speech kneepoint read from the curve as it
        /// stands.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "This is using a clearer formatting for nested LINQ queries")]
        private InputGainKneepoints CreateInputGainKneepointsForFrequency(int frequency, IReadOnlyDictionary<int, Spectrum> sinusoidRealEarInsertionGainTargets,
            IInterpolator fiftyDbElrotoSpeechSpectrumAndInterpolator)
        {
            var inputGainPoints = new SortedList<double, double>();
            foreach (int inputLevel in sinusoidRealEarInsertionGainTargets.Keys)
            {
                // Each spectrum is indexed at this frequency.
                double gainAtFrequency = sinusoidRealEarInsertionGainTargets[inputLevel][frequency];
                inputGainPoints.Add(inputLevel, gainAtFrequency);
            }

            double minimumInputLevel = inputGainPoints.Keys.Min();
            Tuple<double, double> thresholdPointOnTarget = CalculateThresholdKneepoint(frequency, inputGainPoints);
            double thresholdKneepinputLevel = thresholdPointOnTarget.Item1;
            double thresholdKneepointGain = thresholdPointOnTarget.Item2;

            // When the threshold level equals a sinusoid level, the sinusoid gain is kept.
            if (!inputGainPoints.ContainsKey(thresholdKneepinputLevel))
            {
                inputGainPoints.Add(thresholdKneepinputLevel, thresholdKneepointGain);
            }

            // minimumInputLevel was taken before the threshold point was added. Example with
            // sinusoid levels 50, 65 and 80: a threshold at 55 resets the 50 point to the
            // threshold gain, so gain is flat from 50 to 55. A threshold at 28 leaves the 50 point
            // unchanged and becomes the new lowest point.
            if (thresholdKneepinputLevel >= minimumInputLevel)
            {
                //The gain at the minimum input level is set to the threshold kneepoint gain. This has the effect of flatlining the gain curve below threshold.
                inputGainPoints[minimumInputLevel] = thresholdKneepointGain;
            }

            //calculate speech-level assumption kneepoint
            double speechKneepointInputLevel = Math.Log10(frequency);
            // The speech spectrum value at this frequency, a level in dB, becomes the input level
            // of the speech kneepoint.
            double speechLevelKneepoinvalue = fiftyDbElrotoSpeechSpectrumAndInterpolator.Interpolate(speechKneepointInputLevel);
            double speechKneepointGain;
            // Below the threshold level the kneepoint takes the threshold gain instead of reading
            // the curve.
            if (speechLevelKneepoinvalue < thresholdKneepinputLevel)
            {
                speechKneepointGain = thresholdKneepointGain;
            }
            else
            {
                // This curve already includes the threshold point and the flattened minimum.
                speechKneepointGain = _interpolatorFactory.CreateInterpolator(inputGainPoints.Keys.AsReadOnlyList(), inputGainPoints.Values.AsReadOnlyList())
                    .Interpolate(speechLevelKneepoinvalue);
            }

            if (!inputGainPoints.ContainsKey(speechLevelKneepoinvalue))
            {
                inputGainPoints.Add( speechLevelKneepoinvalue, speechKneepointGain);
            }
           
            // Kneepoints come out in ascending input-level order.
            return new InputGainKneepoints(inputGainPoints.Select(p => new Kneepoint(p.Key, p.Value)));
        }

        /// <summary>
        /// Called before any kneepoint is added, so the threshold gain is interpolated from the
        /// sinusoid points alone, whose keys the SortedList keeps ascending.
        /// </summary>
        private Tuple<double, double> CalculateThresholdKneepoint(int frequency, IReadOnlyDictionary<double, double> inputGainPoints)
        {
            IReadOnlyList<double> inputGains = inputGainPoints.Keys.AsReadOnlyList();
            IReadOnlyList<double> gains = inputGainPoints.Values.AsReadOnlyList();
            IInterpolator interpolator = _interpolatorFactory.CreateInterpolator(inputGains, gains);

            double inputValueOfThresholdKneepoint = LookupThresholdKneepoint(frequency);
            double gainValueOfThresholdKneepoint = interpolator.Interpolate(inputValueOfThresholdKneepoint);
            return new Tuple<double, double>(inputValueOfThresholdKneepoint, gainValueOfThresholdKneepoint);
        }

        private static double LookupThresholdKneepoint(int frequency)
        {
            // Twenty entries, one per channel edge in GetElrotoChannelIndexForFrequency; the two
            // tables must stay the same length and order.
            double[] thresholdKneepointLevel = { 46, 37, 33, 30, 29, 28, 29, 28, 27, 27, 28, 28, 29, 29, 29, 29, 30, 31, 32, 33 };

            // Example: 1000 Hz gives index 5, which yields a level of 28.
            int index = GetElrotoChannelIndexForFrequency(frequency);
            return thresholdKneepointLevel[index];
        }

        /// <summary>
        /// Returns the index of the smallest channel edge strictly above the frequency. For
        /// example, 1000 Hz picks edge 1030 at index 5, and 230 Hz picks 390 at index 1. At or
        /// above 10200, Where is empty and Min throws InvalidOperationException. BinarySearch finds
        /// the edge because the table is ascending.
        /// </summary>
        private static int GetElrotoChannelIndexForFrequency(int inputFrequency)
        {
            int[] discreteFrequencies = { 230, 390, 550, 710, 870, 1030, 1170, 1450, 1650, 1950, 2350, 2650, 3050, 3550, 4050, 4750, 5650, 6750, 7950, 10200 };

            int leastExceedingFrequency = discreteFrequencies.Where(xf => xf > inputFrequency).Min();
            return Array.BinarySearch(discreteFrequencies, leastExceedingFrequency);
        }

        /// <summary>
        /// Works in two interpolation stages: gain over input level per frequency, then gain over
        /// log frequency per requested level, sampled at the output frequencies.
        /// </summary>
        private IReadOnlyDictionary<int, Spectrum> GetRealEarInsertionGainSpeechSpectrums(IReadOnlyDictionary<int, InputGainKneepoints> inputGainSpectrums, IReadOnlyList<int> outputLevels, SpectrumDefinition outputSpectrumDefinition,
           IInterpolator fiftyDbElrotoSpeechSpectrumInterpolator)
        {
            IReadOnlyDictionary<int, IInterpolator> gainVsInputInterpolators = GetGainVsInputInterpolators(inputGainSpectrums);

            IReadOnlyDictionary<int, IInterpolator> gainVsLogFrequencyInterpolators = GetGainVsLogFrequencyInterpolators(inputGainSpectrums, gainVsInputInterpolators, outputLevels, fiftyDbElrotoSpeechSpectrumInterpolator);

            return CalculateReigSpeechSpectrums(gainVsLogFrequencyInterpolators, outputSpectrumDefinition);
        }

        /// <summary>
        /// One interpolator per frequency, built from that frequency's kneepoints.
        /// </summary>
        private IReadOnlyDictionary<int, IInterpolator> GetGainVsInputInterpolators(IReadOnlyDictionary<int, InputGainKneepoints> inputGainCollections)
        {
            var result = new Dictionary<int, IInterpolator>(inputGainCollections.Count);
            foreach (var inputLevelKneepoints in inputGainCollections)
            {
                InputGainKneepoints xyGainKneePoints = inputLevelKneepoints.Value;
                IInterpolator interpolator = _interpolatorFactory.CreateInterpolator(xyGainKneePoints.InputLevels, xyGainKneePoints.Gains);
                result.Add(inputLevelKneepoints.Key, interpolator);
            }

            return result;
        }

        /// <summary>
        /// requestedInputLevels receives the caller's output levels, which key the result, and
        /// interpolator is the 50 dB speech spectrum.
        /// </summary>
        private IReadOnlyDictionary<int, IInterpolator> GetGainVsLogFrequencyInterpolators(IReadOnlyDictionary<int, InputGainKneepoints> inputGainCollections, IReadOnlyDictionary<int,IInterpolator> gainVsInputInterpolators, IReadOnlyList<int> requestedInputLevels,
            IInterpolator interpolator)
        {
            IReadOnlyList<int> frequencies = inputGainCollections.Keys.AsReadOnlyList();

            var result = new Dictionary<int, IInterpolator>(requestedInputLevels.Count);

            foreach (int inputLevelOfInterest in requestedInputLevels) //we trust the order of inputLevel is same across frequencies
            {
                var gainByFrequency = new Dictionary<int, double>(frequencies.Count);
                foreach (int frequency in frequencies)
                {
                    // Example: if the speech spectrum reads 44 at this frequency, the correction
                    // is -6 and a requested level of 65 is read on the curve at 59.
                    double sinusoidToSpeechLevelCorrection = GetSinusoidToSpeechLevelCorrection(frequency, interpolator);
                    double inputLevelToBeInterpolated = inputLevelOfInterest + sinusoidToSpeechLevelCorrection;

                    double gain = gainVsInputInterpolators[frequency].Interpolate(inputLevelToBeInterpolated);
                    gainByFrequency[frequency] = gain;
                }
                // Keys and Values of the same dictionary enumerate in matching order, so each log
                // frequency stays paired with its gain.
                double[] logOfFrequencies = gainByFrequency.Keys.Select(f => Math.Log10(f)).AsArray(gainByFrequency.Count);
                IInterpolator newInterpolator = _interpolatorFactory.CreateInterpolator(logOfFrequencies,
                    gainByFrequency.Values.AsReadOnlyList());
                result.Add(inputLevelOfInterest, newInterpolator);
            }

            return result;
        }

        /// <summary>
        /// A repeated frequency in outputSpectrumDefinition makes Dictionary.Add throw
        /// ArgumentException. Values and the new definition come from the same dictionary, so they
        /// line up.
        /// </summary>
        private static IReadOnlyDictionary<int, Spectrum> CalculateReigSpeechSpectrums(
            IReadOnlyDictionary<int, IInterpolator> gainVsLogFrequencyInterpolators,
            SpectrumDefinition outputSpectrumDefinition)
        {
            int[] inputLevels = gainVsLogFrequencyInterpolators.Keys.ToArray();

            var targetCurves = new Dictionary<int, Spectrum>(inputLevels.Length);

            foreach (int inputLevel in inputLevels)
            {
                IInterpolator frequencyInterpolator = gainVsLogFrequencyInterpolators[inputLevel];
                var gainByFrequency = new Dictionary<int, double>(outputSpectrumDefinition.Count);
                foreach (int frequency in outputSpectrumDefinition.Frequencies)
                {
                    gainByFrequency.Add(frequency, frequencyInterpolator.Interpolate(Math.Log10(frequency)));
                }

                targetCurves[inputLevel] = new Spectrum(gainByFrequency.Values, new SpectrumDefinition(gainByFrequency.Keys));
            }
           
            return targetCurves;
        }

        private static double GetSinusoidToSpeechLevelCorrection(int frequency, IInterpolator fiftyDbElrotoSpeechSpectrumLogFrequencyInterpolator)
        {
            double logOfFrequency = Math.Log10(frequency);
            // Positive when the speech spectrum lies above 50 at this frequency, which raises the
            // level read on the gain curve.
            return fiftyDbElrotoSpeechSpectrumLogFrequencyInterpolator.Interpolate(logOfFrequency) - 50;
        }

        //Competitive experience matching: scales all target curves by 0.6
        internal static IReadOnlyDictionary<int, Spectrum> ApplyCompetitiveTargetExperienceOffset(IReadOnlyDictionary<int, Spectrum> targetCurves)
        {
            // Keys are unchanged. CorrectOverlappingTargets, which runs next, picks entries by
            // their position in this dictionary's enumeration.
            return targetCurves.ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value * 0.6);
        }

        //Correct for overlapping gain at moderate targets
        internal static IReadOnlyDictionary<int, Spectrum> CorrectOverlappingTargets(
            IReadOnlyDictionary<int, Spectrum> inputTargets)
        {
            // Keys are taken in enumeration order without sorting, and the first, second and third
            // are treated as soft, moderate and loud. Fewer than three keys throws
            // IndexOutOfRangeException, and any later entries are left out of the result.
            int[] sortedTargetLevels = inputTargets.Keys.ToArray();
            Spectrum softTarget = inputTargets[sortedTargetLevels[0]];
            Spectrum moderateTarget = inputTargets[sortedTargetLevels[1]];
            Spectrum loudTarget = inputTargets[sortedTargetLevels[2]];

            int[] moderateTargetFrequencies = moderateTarget.Keys.ToArray();
            // Example at one frequency: soft 20, moderate 24 and loud 26 become 24, 24 and 24.
            // Values follow the moderate target's frequencies but take the soft and loud
            // definitions, so all three must list the same frequencies in the same order.
            IReadOnlyList<double> correctedSoftTargetValues = moderateTargetFrequencies
                .SelectToReadOnlyList(frequency => Math.Max(softTarget[frequency], moderateTarget[frequency]));
            IReadOnlyList<double> correctedLoudTargetValues = moderateTargetFrequencies
                .SelectToReadOnlyList(frequency => Math.Min(moderateTarget[frequency], loudTarget[frequency]));

            return new Dictionary<int, Spectrum>
            {
                {sortedTargetLevels[0], new Spectrum(correctedSoftTargetValues, softTarget.Definition)},
                {sortedTargetLevels[1], moderateTarget},
                {sortedTargetLevels[2], new Spectrum(correctedLoudTargetValues, loudTarget.Definition)}
            };
        }
    }
}

/*
 * Builds Elroto insertion-gain targets for one ear from that ear's audiogram. GenerateTarget
 * fetches the thresholds and checks that 500, 1000, 2000 and 4000 Hz are present.
 * CalculateAirConductionThresholds then clamps them to 5..90, fills 250 and 8000 Hz by
 * log-frequency interpolation, and stores the six values in fields. A three-point pure-tone
 * average and four 0/1 severity flags are derived next, also held in fields, and the three curve
 * methods read only that field state. The curves are rejected if any value is NaN or infinite;
 * otherwise they are wrapped, with both factories, in an ElrotoTarget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    /// Produces Elroto insertion-gain target curves for one ear at 40, 60 and 80 dB input. The
    /// fields below hold per-call state that GenerateTarget writes before the curve formulas read
    /// it. Concurrent calls on one instance would therefore share and overwrite these values.
    /// </summary>
    public class ElrotoTargetGenerator : IElrotoTargetGenerator
    {
        /// <summary>
        /// Supplies the per-side audiogram that GenerateTarget reads first; the constructor does
        /// not assign it.
        /// </summary>
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;
        /// <summary>
        /// Clamped thresholds at the six Elroto frequencies. CalculateAirConductionThresholds
        /// overwrites all six on each GenerateTarget call, and the curve formulas only read them.
        /// Each lies between 5 and 90, so the formulas that divide by one of them, or take its
        /// logarithm, never get zero.
        /// </summary>
        private double _airConductionThresholdAt250;
        private double _airConductionThresholdAt500;
        private double _airConductionThresholdAt1000;
        private double _airConductionThresholdAt2000;
        private double _airConductionThresholdAt4000;
        private double _airConductionThresholdAt8000;
        /// <summary>
        /// Average from GetPureToneAverage over three points of the clamped thresholds. It decides
        /// the severity flags and enters most curve formulas, in several of them as a divisor.
        /// </summary>
        private double _pureToneAverage;
        /// <summary>
        /// The severity flags hold 0.0 or 1.0 rather than bool, so formulas can add or multiply
        /// them directly, and If tests them for exactly 1.0. Because the bands below do not
        /// overlap, at most one flag is 1.0 per call.
        /// </summary>
        private double _isNormal;
        private double _isMild;
        private double _isModerate;
        private double _isSevere;
        /// <summary>
        /// Both factories are only stored here and handed to the ElrotoTarget that GenerateTarget
        /// returns.
        /// </summary>
        private readonly IInterpolatorFactory _interpolatorFactory;
        private readonly ITargetSinusoidToSpeechConverterFactory _sinusoidToSpeechConverterFactory;        

        /// <summary>
        /// Both factories are required and are passed on to every ElrotoTarget this generator
        /// builds.
        /// </summary>
        public ElrotoTargetGenerator(IInterpolatorFactory interpolatorFactory,
            ITargetSinusoidToSpeechConverterFactory sinusoidToSpeechConverterFactory)
        {
            // Both arguments are checked before either field is assigned.
            interpolatorFactory.ThrowIfNull("interpolatorFactory");
            sinusoidToSpeechConverterFactory.ThrowIfNull("sinusoidToSpeechConverterFactory");

            _interpolatorFactory = interpolatorFactory;
            _sinusoidToSpeechConverterFactory = sinusoidToSpeechConverterFactory;
        }

        /// <summary>
        /// Call order matters: thresholds first, then the average, then the flags, then the curves,
        /// because each step reads fields the previous one wrote. Throws InvalidOperationException
        /// when a required audiogram point is missing or a curve value is not finite.
        /// </summary>
        public IElrotoTarget GenerateTarget(Side side)
        {
            Spectrum airConductionThresholds = _patientInformationFeature.GetConductionThresholdsPreferringAverage(
                side, FittingFormulaName.Elroto);

            // Only these four points are mandatory; 250 and 8000 Hz may be absent because
            // CalculateAirConductionThresholds interpolates them. The check runs on the raw
            // spectrum, before any limiting.
            if (!airConductionThresholds.ContainsKey(500) || !airConductionThresholds.ContainsKey(1000) ||
                !airConductionThresholds.ContainsKey(2000) || !airConductionThresholds.ContainsKey(4000))
            {
                throw new InvalidOperationException(
                    "Air conduction thresholds is missing a required point.  Must have points at 500, 1000, 2000 and 4000");
            }

            // Must come before the dictionary below, which reads the six fields this call sets.
            CalculateAirConductionThresholds(airConductionThresholds);

            // Gathers the six clamped values under their frequencies so the average can be
            // computed from them.
            IReadOnlyDictionary<int, double> roundedAndLimited = new Dictionary<int, double>
            {
                {250, _airConductionThresholdAt250},
                {500, _airConductionThresholdAt500},
                {1000, _airConductionThresholdAt1000},
                {2000, _airConductionThresholdAt2000},
                {4000, _airConductionThresholdAt4000},
                {8000, _airConductionThresholdAt8000}
            };

            // The conversion bounds values to -10..130, which is wider than the 5..90 these
            // thresholds were already clamped to, so an in-range value passes it unchanged.
            _pureToneAverage = roundedAndLimited.GetPureToneAverage(numberOfPoints: 3,
                doubleConversionFunction: doubleValue => doubleValue.LimitByUpperBound(130.0).LimitByLowerBound(-10.0));

            // The flags are reset first because the fields keep the previous call's values;
            // without this, a flag set for an earlier audiogram would stay 1.0.
            _isNormal = 0.0;
            _isMild = 0.0;
            _isModerate = 0.0;
            _isSevere = 0.0;
            // Bands: up to 30 is normal, above 30 to 50 mild, above 50 to 70 moderate, above 70 to
            // 90 severe. For example 50.0 sets mild and 50.1 moderate, while an average above 90
            // leaves every flag at 0.
            if (_pureToneAverage <= 30.0) _isNormal = 1.0;
            if (30.0 < _pureToneAverage && _pureToneAverage <= 50.0) _isMild = 1.0;
            if (50.0 < _pureToneAverage && _pureToneAverage <= 70.0) _isModerate = 1.0;
            if (70.0 < _pureToneAverage && _pureToneAverage <= 90.0) _isSevere = 1.0;

            // Keyed by input level (40, 60, 80). Each method builds a new ten-point spectrum at
            // 250, 500, 750, 1100, 1500, 2000, 3000, 4000, 6000 and 8000 Hz.
            var curves = new Dictionary<int, Spectrum>()
            {
                {40, CalculateSinusoidRealEarInsertionGainValuesAt40dB()},
                {60, CalculateSinusoidRealEarInsertionGainValuesAt60dB()},
                {80, CalculateSinusoidRealEarInsertionGainValuesAt80dB()}
            };

            // Several formulas divide by the average, a threshold or an expression built from
            // them. A zero denominator would give infinity or NaN, which is caught here rather
            // than passed into the target.
            if (DoTargetCurvesContainInvalidValues(curves))
            {
                // The message shows the audiogram as fetched, before clamping and interpolation.
                throw new InvalidOperationException($"The Elroto Targets contain some invalid values for the audiogram: {airConductionThresholds}");
            }

            // The curves dictionary is passed on as built, together with both factories.
            return new ElrotoTarget(curves, _interpolatorFactory, _sinusoidToSpeechConverterFactory);
        }

        /// <summary>
        /// Returns true as soon as any value in any curve is NaN or infinite, because Any stops at
        /// the first match. An empty dictionary or empty curves give false.
        /// </summary>
        private static bool DoTargetCurvesContainInvalidValues(IReadOnlyDictionary<int, Spectrum> targetCurves)
        {
            return targetCurves.Values.Any(targetCurve => targetCurve.Keys.Any(frequency => !IsValid(targetCurve[frequency])));
        }

        /// <summary>
        /// Accepts every finite double, including negative gains.
        /// </summary>
        private static bool IsValid(double x)
        {
            return !double.IsNaN(x) && !double.IsInfinity(x);
        }

        /// <summary>
        /// Calculates air conduction thresholds (250, 500, 1000, 2000, 4000, 8000)
        ///  Limit all thresholds between 5 and 90
        ///  Interpolate linear over log frequency - determine equivalent AC Audiometry values for missing frequencies
        ///  Limit the result between 5 and 90 again
        /// </summary>
        private void CalculateAirConductionThresholds(Spectrum airConductionThresholds)
        {
            // 1. Apply a limit of 5 and 90 to the values
            Spectrum airConductionSpectrum = PerformLimitingOnAudiogramToBetweenFiveAndNinety(airConductionThresholds);

            // 2. Determine equivalent AC Audiometry values for 250, 8K Hz
            var elrotoAirConductionFrequencies = new SpectrumDefinition(new[] { 250, 500, 1000, 2000, 4000, 8000 });
            // Interpolates in the natural log of frequency, so equal frequency ratios count as
            // equal steps. The input spectrum may also contain frequencies outside the six Elroto
            // points; these only feed the interpolator.
            IInterpolator interpolator = _interpolatorFactory.CreateInterpolator(
                    airConductionSpectrum.Frequencies.Select(f => Math.Log(f)).AsArray(
                        airConductionSpectrum.Definition.Count),
                airConductionSpectrum.Levels);

            // Measured points are copied as they are and only absent Elroto frequencies are
            // interpolated. As a result, 500 through 4000 always come from the audiogram.
            var output = new Spectrum(elrotoAirConductionFrequencies.Frequencies
                .Select(elrotoFrequency => airConductionSpectrum.ContainsKey(elrotoFrequency)
                    ? airConductionSpectrum[elrotoFrequency]
                    : interpolator.Interpolate(Math.Log(elrotoFrequency)))
                .AsArray(elrotoAirConductionFrequencies.Count), elrotoAirConductionFrequencies);

            // 3. Perform limiting on the interpolated audiogram, setting the members
            var output2 = PerformLimitingOnAudiogramToBetweenFiveAndNinety(output);
            // output2 holds exactly the six Elroto frequencies, so each lookup below finds its
            // key.
            _airConductionThresholdAt250 = output2[250];
            _airConductionThresholdAt500 = output2[500];
            _airConductionThresholdAt1000 = output2[1000];
            _airConductionThresholdAt2000 = output2[2000];
            _airConductionThresholdAt4000 = output2[4000];
            _airConductionThresholdAt8000 = output2[8000];
        }

        /// <summary>
        /// Clamps every level to the inclusive range 5..90 and keeps all input frequencies: 0
        /// becomes 5, 100 becomes 90 and 42 stays 42. It runs twice, first so out-of-range points
        /// do not pull interpolated values, and again so the six stored values lie in 5..90
        /// whatever the interpolator returns.
        /// </summary>
        private static Spectrum PerformLimitingOnAudiogramToBetweenFiveAndNinety(Spectrum input)
        {
            // Max applies the lower bound, then Min the upper one. ToDictionary throws if a
            // frequency repeats.
            var forLimiting = input.Frequencies.ToDictionary(frequency => frequency,
                frequency => Math.Min(Math.Max(input[frequency], 5.0), 90.0));
            // Values and Keys of one dictionary enumerate in matching order, so each level stays
            // paired with its frequency.
            return new Spectrum(forLimiting.Values, new SpectrumDefinition(forLimiting.Keys));
        }

        /// <summary>
        /// Returns trueResult only when condition is exactly 1.0, which is what the severity flags
        /// and the comparison helpers produce. Any other value, such as 0.5 or 2.0, selects
        /// falseResult.
        /// </summary>
        private static double If(double condition, double trueResult, double falseResult)
        {
            return condition == 1.0 ? trueResult : falseResult;
        }

        /// <summary>
        /// The comparison helpers return 1.0 or 0.0 instead of bool so a comparison can be added,
        /// subtracted or multiplied inside a formula. For example, Less(3, 5) is 1.0 and Less(5, 5)
        /// is 0.0.
        /// </summary>
        private static double Less(double x, double y)
        {
            return x < y ? 1.0 : 0.0;
        }

        private static double LessOrEqual(double x, double y)
        {
            // Unlike Less, equal arguments give 1.0: LessOrEqual(5, 5) is 1.0.
            return x <= y ? 1.0 : 0.0;
        }

        private static double Greater(double x, double y)
        {
            return x > y ? 1.0 : 0.0;
        }

        /// <summary>
        /// Equal arguments give 1.0, unlike Greater: GreaterOrEqual(5, 5) is 1.0 while Greater(5,
        /// 5) is 0.0.
        /// </summary>
        private static double GreaterOrEqual(double x, double y)
        {
            return x >= y ? 1.0 : 0.0;
        }

        /// <summary>
        /// Target for 40 dB input. Each point mixes clamped thresholds, the average and the
        /// severity flags. Most points go through Math.Round, which by default sends a midpoint to
        /// the even neighbour, so 2.5 gives 2 and 3.5 gives 4. The 750, 1100, 1500, 3000 and 6000
        /// Hz points have no audiogram value of their own and are computed from the others.
        /// </summary>
        private Spectrum CalculateSinusoidRealEarInsertionGainValuesAt40dB()
        {
            var sinusoid = new Dictionary<int, double>();

            // Two rounded terms plus an unrounded Min, so this value need not be whole. When the
            // ear is severe, If swaps in constants for the 250 Hz threshold in both Min branches.
            sinusoid.Add(250, Math.Round(0.006833244309 * _airConductionThresholdAt250 * _pureToneAverage) +
                              Math.Min(
                                  If(_isSevere, 16.00003406, 0.1999996762 * _airConductionThresholdAt250),
                                  0.004443921434 * _airConductionThresholdAt250 * _airConductionThresholdAt500 +
                                  0.004443921434 * _airConductionThresholdAt250 *
                                  If(_isSevere, -4.993516021, _airConductionThresholdAt250)) -
                              Math.Round(0.1262685049 * Math.Max(_airConductionThresholdAt1000,
                                  _airConductionThresholdAt2000 - 0.1262685049 * _pureToneAverage)));

            // Example, not severe, with thresholds of 30, 40 and 60 at 250, 500 and 4000 Hz and an
            // average of 50. First, 0.002088·30·40 ≈ 2.51. Next, 50 + 0.1674·60 ≈ 60.05 is below
            // 64.26, so Max gives 64.26 and 0.005218·40·64.26 ≈ 13.41. The sum ≈ 15.92 rounds to
            // 16.
            sinusoid.Add(500, Math.Round(0.002087998785 * _airConductionThresholdAt250 *
                                         If(_isSevere, 85.07467754, _airConductionThresholdAt500) +
                                         0.005217820748 * _airConductionThresholdAt500 *
                                         Math.Max(_pureToneAverage + 0.1674151573 * _airConductionThresholdAt4000,
                                             64.25769993)));

            // The 500 Hz threshold is a divisor here; with it at least 5, that term stays at most
            // about 0.53. Example, not severe, with 1000 Hz at 45, 500 Hz at 40 and an average of
            // 50: 9.46 + 0.07 + 10.17 ≈ 19.70, rounded to 20.
            sinusoid.Add(750, Math.Round(3.073624111 * _isSevere + 0.2102145376 * _airConductionThresholdAt1000 +
                                         2.637686827 / _airConductionThresholdAt500 +
                                         0.005085842991 * _airConductionThresholdAt500 * _pureToneAverage));

            // The mild flag is added both directly and inside the Max. The 4000 Hz terms count
            // only when the ear is severe.
            sinusoid.Add(1100, Math.Round(_isMild + 0.1990238072 * _airConductionThresholdAt1000 +
                                          0.05015006578 * _airConductionThresholdAt4000 * _isSevere +
                                          0.004417159787 * _airConductionThresholdAt1000 * _pureToneAverage +
                                          0.03471271433 * Math.Max(_airConductionThresholdAt2000,
                                              _airConductionThresholdAt1000 + _isMild +
                                              Math.Round(0.05015006578 * _airConductionThresholdAt4000 *
                                                         _isSevere))));

            // Greater subtracts 1 when the 1000 Hz threshold is below the constant, and a moderate
            // ear loses another 1.
            sinusoid.Add(1500, Math.Round(0.3161288503 * _airConductionThresholdAt2000 +
                                          0.004616683532 * Math.Max(_airConductionThresholdAt1000,
                                              0.3161288503 * _airConductionThresholdAt2000) *
                                          Math.Max(_pureToneAverage,
                                              _airConductionThresholdAt4000 - 40.47757392)
                                          - _isModerate - Greater(25.45798498, _airConductionThresholdAt1000) -
                                          0.08232843819 * _pureToneAverage));

            // The fixed 7 is subtracted after rounding, so the result stays whole.
            sinusoid.Add(2000, Math.Round(0.0009338537075 * _airConductionThresholdAt1000 * _pureToneAverage +
                                          0.05306740799 *
                                          Math.Min(_airConductionThresholdAt4000, 84.61764692) +
                                          Math.Min(19.09917979 + _airConductionThresholdAt500,
                                              _isSevere + 0.4940020222 * _airConductionThresholdAt2000)) - 7.0);

            // Rounded twice: first the inner sum, then again after subtracting the severe-only
            // 4000 Hz term. If picks 0.672 when moderate and otherwise the mild flag itself, so a
            // mild ear adds 1 and a normal or severe ear adds 0.
            sinusoid.Add(3000, Math.Round(Math.Round(0.2505990058 * _airConductionThresholdAt4000 +
                                                     If(_isModerate, 0.6719241261, _isMild) +
                                                     Math.Min(_airConductionThresholdAt500,
                                                         0.2646290312 * _airConductionThresholdAt2000)
                                                     - 3.112550994 - GreaterOrEqual(50.89493098,
                                                         _airConductionThresholdAt4000)) -
                                          0.02847372265 * _airConductionThresholdAt4000 * _isSevere));

            // The leading quotient counts only when Less finds the 500 Hz threshold below the
            // scaled 4000 Hz threshold. Otherwise it is zero, and only the rounded part minus the
            // normal flag remains. The 8000 Hz threshold divides several terms and is at least 5
            // here.
            sinusoid.Add(4000, -(_airConductionThresholdAt8000 *
                                 Less(_airConductionThresholdAt500, 0.2442766656 * _airConductionThresholdAt4000) *
                                 Math.Min(_airConductionThresholdAt2000,
                                     _airConductionThresholdAt8000 + -180.0537884 / _airConductionThresholdAt8000))
                               / (180.0537884 + 6.607683648 * _airConductionThresholdAt8000) + Math.Round(
                                   -180.0537884 / _airConductionThresholdAt8000 +
                                   0.500014873 * Math.Min(80.5692008, _airConductionThresholdAt4000)
                                   - 6.607683648 * _isSevere) - _isNormal);

            // The same Greater comparison appears three times: when it is 1, a severe ear gains 2
            // and a larger divisor, and every ear loses 3. Example, not severe, with 30 at 250 Hz,
            // 60 at 4000 Hz, 70 at 8000 Hz and an average of 50. Here 0.087·30·50 − 248.46 is
            // negative, so Max gives 50.93, which is not above 60, and Greater is 0. Then (2.35 +
            // 70 − 3.73) / 2.67 ≈ 25.67, and Ceiling gives 26.
            sinusoid.Add(6000, 2.0 * _isSevere *
                               Greater(
                                   Math.Max(
                                       0.08703426373 * _airConductionThresholdAt250 * _pureToneAverage - 248.4641672,
                                       50.93179322),
                                   _airConductionThresholdAt4000) +
                               Math.Ceiling((2.347101415 + _airConductionThresholdAt8000
                                                         - 0.07467243396 * _pureToneAverage) /
                                            (2.672861028 + _isSevere *
                                             Greater(
                                                 Math.Max(
                                                     0.08703426373 * _airConductionThresholdAt250 *
                                                     _pureToneAverage - 248.4641672, 50.93179322),
                                                 _airConductionThresholdAt4000))) -
                               3.0 * Greater(
                                   Math.Max(
                                       0.08703426373 * _airConductionThresholdAt250 * _pureToneAverage - 248.4641672,
                                       50.93179322),
                                   _airConductionThresholdAt4000));

            // The average is a divisor in both Min branches, and a severe ear loses about 10 after
            // rounding.
            sinusoid.Add(8000, Math.Round(Math.Min(
                                     Math.Max(181.874957 / _pureToneAverage,
                                         73.25068988 + _airConductionThresholdAt500 -
                                         _airConductionThresholdAt4000),
                                     90.93747849 / _pureToneAverage + 0.3949944893 *
                                     Math.Min(_airConductionThresholdAt8000,
                                         82.4891163) - 14.72074811)) -
                               9.999988895 * _isSevere);

            // Keys and Values come from the same dictionary, so each gain stays with its
            // frequency.
            return new Spectrum(sinusoid.Values, new SpectrumDefinition(sinusoid.Keys));
        }

        /// <summary>
        /// Target for 60 dB input, at the same ten frequencies as the 40 dB curve. Some points here
        /// use Floor or Ceiling instead of Round, and the 3000 and 4000 Hz points are left
        /// unrounded.
        /// </summary>
        private Spectrum CalculateSinusoidRealEarInsertionGainValuesAt60dB()
        {
            var sinusoid = new Dictionary<int, double>();

            // The last term, at most 4 because of the Min, is subtracted only when the 4000 Hz
            // threshold is at least 60 above the 500 Hz one.
            sinusoid.Add(250, Math.Round(4.476462789 + 0.006951188949 * _airConductionThresholdAt250 * _pureToneAverage +
                                         Greater(Math.Max(_pureToneAverage, _airConductionThresholdAt250),
                                             Math.Min(60.82078357, _pureToneAverage)) -
                                         0.1075194999 * Math.Max(_airConductionThresholdAt2000,
                                             _airConductionThresholdAt1000)) -
                              Math.Min(_airConductionThresholdAt2000 / _airConductionThresholdAt250, 4) *
                              LessOrEqual((60.0 + _airConductionThresholdAt500),
                                  _airConductionThresholdAt4000));

            // Floor always rounds down, so 12.9 gives 12. A severe ear raises the 250 Hz option
            // inside the Min by about 13.7.
            sinusoid.Add(500, Math.Floor(0.002102917873 * _airConductionThresholdAt500 * Math.Max(
                                             107.6901491 + _airConductionThresholdAt250,
                                             2.064645266 * _pureToneAverage +
                                             Math.Min(7.868899152 + _airConductionThresholdAt4000,
                                                 _airConductionThresholdAt250 + 13.66315463 * _isSevere))));

            sinusoid.Add(750, Math.Round(0.1542273197 * _airConductionThresholdAt1000 +
                                         0.05313490179 * _airConductionThresholdAt4000 * _isSevere +
                                         0.003793888029 * _airConductionThresholdAt500 * Math.Max(
                                             _pureToneAverage + _isSevere,
                                             _airConductionThresholdAt1000) +
                                         GreaterOrEqual(_airConductionThresholdAt500,
                                             _pureToneAverage + 0.1542273197 * _airConductionThresholdAt1000)));

            // Less(_isSevere, LessOrEqual(...)) is 1 only for an ear that is not severe whose
            // selected threshold is at or below the 500 Hz threshold. The selected threshold is
            // 250 Hz when moderate and 1000 Hz otherwise. In that case the ear loses 1.
            sinusoid.Add(1100, _isMild + Math.Ceiling(0.005815517301 * _airConductionThresholdAt1000 *
                                                      _pureToneAverage +
                                                      Math.Max(0.03661095277 * _airConductionThresholdAt4000,
                                                          2.905367759) -
                                                      _isNormal) -
                               Less(_isSevere, LessOrEqual(
                                   If(_isModerate, _airConductionThresholdAt250, _airConductionThresholdAt1000),
                                   _airConductionThresholdAt500)));

            // When moderate, If uses the 2000 Hz threshold instead of the 1000 Hz one. The
            // GreaterOrEqual beside it then compares that value with itself and is always 1.
            sinusoid.Add(1500, Math.Round(2.189554726 * _isSevere +
                                          0.003390188145 * _airConductionThresholdAt1000 *
                                          _airConductionThresholdAt2000 +
                                          0.01407552708 * If(_isModerate, _airConductionThresholdAt2000,
                                              _airConductionThresholdAt1000) * GreaterOrEqual(
                                              If(_isModerate, _airConductionThresholdAt2000,
                                                  _airConductionThresholdAt1000),
                                              _airConductionThresholdAt2000) + 0.1575036782 * Math.Max(If(_isModerate,
                                              _airConductionThresholdAt2000 - 0.003390188145 *
                                              _airConductionThresholdAt1000 * _airConductionThresholdAt2000,
                                              _airConductionThresholdAt2000), _pureToneAverage)));

            // The rounded part is at least 8.29 and grows with the 2000 Hz threshold. A floored
            // product is added and just under 5 is subtracted, so the result is not a whole
            // number.
            sinusoid.Add(2000, Math.Round(_isSevere + Math.Max(8.290963487, 0.4064945446 * _airConductionThresholdAt2000))
                               + Math.Floor(0.0006222163131 *
                                            Math.Max(_airConductionThresholdAt4000 - _airConductionThresholdAt2000,
                                                _airConductionThresholdAt1000) *
                                            Math.Max(
                                                _airConductionThresholdAt500 + _airConductionThresholdAt4000 -
                                                _airConductionThresholdAt2000,
                                                If(_isSevere, 8.290963487, _airConductionThresholdAt4000))) -
                               4.999999906);

            // No rounding is applied. When severe, the first If uses a constant. The inner If adds
            // the GreaterOrEqual result when the smaller of the average and the 500 Hz threshold
            // is below about 60, and otherwise subtracts about 1.
            sinusoid.Add(3000,
                0.1999963999 * If(_isSevere, 59.99985634,
                    Math.Min(55.00019401 + _airConductionThresholdAt500, _airConductionThresholdAt4000)) +
                Math.Min(0.7999945188 * _airConductionThresholdAt500,
                    0.1999963999 * _airConductionThresholdAt2000 +
                    If(Less(Math.Min(_pureToneAverage, _airConductionThresholdAt500),
                            59.99985634),
                        GreaterOrEqual(_airConductionThresholdAt4000, 59.99985634), -0.999863837)) -
                4.999622186);

            // A single unrounded quotient. The denominator is the larger of two expressions minus
            // the natural log of the 250 Hz threshold, which also divides one term. A zero
            // denominator would surface in the finite-value check.
            sinusoid.Add(4000, (21.01228877 * _airConductionThresholdAt4000 - 351.164849) / (Math.Max(
                                                                                                 Math.Max(
                                                                                                     52.66224336,
                                                                                                     _pureToneAverage +
                                                                                                     0.399001019 *
                                                                                                     _airConductionThresholdAt4000 +
                                                                                                     -1410.890647 /
                                                                                                     _airConductionThresholdAt250 -
                                                                                                     6.668247051),
                                                                                                 _airConductionThresholdAt4000 +
                                                                                                 _pureToneAverage -
                                                                                                 _airConductionThresholdAt500 -
                                                                                                 _airConductionThresholdAt1000) -
                                                                                             Math.Log(
                                                                                                 _airConductionThresholdAt250)));

            // Floor of the capped 4000 Hz threshold divided by one more than the average, plus a
            // Min that cannot exceed the 500 Hz threshold, minus a Less term doubled.
            sinusoid.Add(6000, Math.Floor(
                                   Math.Min(_airConductionThresholdAt4000, 60.17219723) / (1.0 + _pureToneAverage)) +
                               Math.Min(13.00000199 * _isSevere + Math.Floor(0.2554171384 *
                                                                             _airConductionThresholdAt8000) +
                                        GreaterOrEqual(
                                            If(_pureToneAverage - 60.17219723, 0.2554171384,
                                                _airConductionThresholdAt4000),
                                            60.17219723) - _isSevere * Math.Floor(0.2554171384 *
                                                                                  _airConductionThresholdAt8000) -
                                        Less(
                                            If(_pureToneAverage - 60.17219723, 0.2554171384,
                                                _airConductionThresholdAt4000),
                                            60.17219723),
                                   _airConductionThresholdAt500) -
                               2.0 * Less(
                                   If(_pureToneAverage - 60.17219723, 0.2554171384,
                                       _airConductionThresholdAt4000),
                                   48.32702301));

            // Example, mild, with an average of 50 and 8000 Hz at 60: 0 + 15.37 + 0 − 13.77 ≈
            // 1.60. Min with LessOrEqual = 1 gives 1, Ceiling(1 − 0) is 1, and Less subtracts
            // nothing, so the gain is 1. With an average above about 79.8, LessOrEqual caps the
            // Min at 0 and Less subtracts 1.
            sinusoid.Add(8000,
                Math.Ceiling(
                    Math.Min(LessOrEqual(_pureToneAverage, 79.81208287),
                        _isNormal + 0.2561571632 * _airConductionThresholdAt8000 +
                        GreaterOrEqual(38.16854306, _pureToneAverage) - 13.76565993)
                    - _isSevere) - Less(79.81208287, _pureToneAverage));

            return new Spectrum(sinusoid.Values, new SpectrumDefinition(sinusoid.Keys));
        }

        /// <summary>
        /// Target for 80 dB input at the same ten frequencies, built from the same fields.
        /// </summary>
        private Spectrum CalculateSinusoidRealEarInsertionGainValuesAt80dB()
        {
            var sinusoid = new Dictionary<int, double>();

            // Less adds 1 when the 250 Hz threshold is below the 500 Hz one. The rounded
            // subtraction uses the 250 Hz threshold instead of the average when severe.
            sinusoid.Add(250, 4.0 + Less(_airConductionThresholdAt250, _airConductionThresholdAt500) +
                              Math.Round(0.006189182472 * _airConductionThresholdAt250 * _pureToneAverage -
                                         0.4302364482 *
                                         _isModerate) -
                              Math.Round(0.1927146354 * Math.Max(_airConductionThresholdAt2000 +
                                                                 _airConductionThresholdAt4000 - 45.17253309 -
                                                                 _pureToneAverage,
                                  If(_isSevere, _airConductionThresholdAt250, _pureToneAverage))));

            // The divisor is the 250 Hz threshold minus about 287. With that threshold at most 90,
            // the divisor is always negative, so the result takes the opposite sign of the
            // numerator.
            sinusoid.Add(500, Math.Round((Math.Min(16.45065864 * Math.Max(_airConductionThresholdAt2000,
                                                       _airConductionThresholdAt1000) -
                                                   644.9580817,
                                            644.9580817) -
                                        _pureToneAverage * Math.Max(16.45065864, _airConductionThresholdAt500))
                                        / (_airConductionThresholdAt250 - 287.3623831)));

            sinusoid.Add(750, Math.Round(0.003857709374 * _airConductionThresholdAt500 *
                                         _airConductionThresholdAt1000 + Math.Max(1.564010555,
                                             -218.7670842 / _pureToneAverage +
                                             0.08559872111 * _airConductionThresholdAt4000 * _isSevere)));

            // Ceiling always rounds up, so 7.1 gives 8. GreaterOrEqual subtracts 1 when the
            // average is at or below about 19.9.
            sinusoid.Add(1100, Math.Ceiling(_isSevere + _airConductionThresholdAt1000 / _pureToneAverage +
                                            0.004113716177 * _airConductionThresholdAt1000 * _pureToneAverage -
                                            0.1674216643 - _isModerate -
                                            GreaterOrEqual(19.88228117, _pureToneAverage)));

            // The normal flag is subtracted after rounding, so a normal ear gets 1 less.
            sinusoid.Add(1500, Math.Round(0.7403958914 + 2.735730463 * _isSevere +
                                          0.002432154012 * _airConductionThresholdAt1000 *
                                          _airConductionThresholdAt2000 +
                                          0.06979441548 * Math.Max(_pureToneAverage,
                                              _airConductionThresholdAt2000 + _isSevere)) - _isNormal);

            sinusoid.Add(2000, Math.Round(0.135242097 * _airConductionThresholdAt2000 + 0.1363735416 *
                                          Math.Min(1.320730494 * _pureToneAverage,
                                              _airConductionThresholdAt2000 +
                                              60.41176702 / _pureToneAverage)) - 4.0);

            // A rounded capped term plus a floored term, minus 3. When severe, the Floor term uses
            // the 2000 Hz threshold minus the 4000 Hz one.
            sinusoid.Add(3000, Math.Round(0.1333680742 * Math.Min(_airConductionThresholdAt4000,
                                              11.40371016 * _airConductionThresholdAt500 * _airConductionThresholdAt500 /
                                              _airConductionThresholdAt2000)) +
                               Math.Floor(0.07957372963 * If(_isSevere,
                                              11.40371016 + _airConductionThresholdAt2000 -
                                              _airConductionThresholdAt4000,
                                              1.444149235 * _airConductionThresholdAt2000 -
                                              0.4441492353 * _airConductionThresholdAt500)) -
                               3.0);

            // Above an average of about 60, a moderate ear gets a quotient and any other ear a
            // constant near 2; otherwise the rounded formula applies. Example, average 45, 500 Hz
            // at 30 and 4000 Hz at 60: Min(30, 15) is 15, and 5.49 + 0.267·15 ≈ 9.50 rounds to 9.
            sinusoid.Add(4000,
                If(Greater(_pureToneAverage, 59.95041496), If(_isModerate,
                        419.9974988 * _airConductionThresholdAt4000 /
                        (_pureToneAverage * Math.Min(_pureToneAverage, _airConductionThresholdAt250))
                        , 1.999955492), Math.Round(5.492922568 + 0.2670869325 *
                                                  Math.Min(_airConductionThresholdAt500,
                                                      _airConductionThresholdAt4000 - 45.00259128))));

            // Severe ears also lose a floored product of the 250 and 4000 Hz thresholds.
            sinusoid.Add(6000, Math.Ceiling(0.09542857226 * _airConductionThresholdAt8000 + 1.601031861 *
                                            Greater(_airConductionThresholdAt4000, 57.24079934) -
                                            4.127342525 - 2.173763546 * Less(63.1944567, _pureToneAverage)) -
                               _isSevere * Math.Floor(0.001308936571 * _airConductionThresholdAt250 *
                                                      _airConductionThresholdAt4000));

            // There are only two possible results: Greater gives 1 or 0, so the gain is −15 or
            // −16. Example: 4000 Hz at 60 times 40, the smaller of the 250 Hz threshold and the
            // average, gives 2400. That is below 6356.8, so the result is −15.
            sinusoid.Add(8000, Greater(6356.835875,
                                   _airConductionThresholdAt4000 *
                                   Math.Min(_airConductionThresholdAt250, _pureToneAverage)) - 16.0);

            return new Spectrum(sinusoid.Values, new SpectrumDefinition(sinusoid.Keys));
        }
    }
}

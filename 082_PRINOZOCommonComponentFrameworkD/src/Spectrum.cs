/*
 * Represents a level spectrum as one double per band of a SpectrumDefinition. The values live in
 * the array held by SpectrumBase and are addressed either by band index or by integer frequency.
 * Constructors accept raw levels, tones or a single repeated value, and every public constructor
 * except the single-tone one checks that the level count matches the definition. AdaptTo and
 * AdaptWithInterpolation move a spectrum onto another definition; the latter fills missing bands
 * by line, spline or parabola, with GetInterpolatedValue computing one band at a time.
 * Element-wise helpers and arithmetic operators build a fresh array and pass it to the private
 * constructor without validation or cloning, and the binary ones first require both operands to
 * share a definition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Holds an array of frequency amplitudes.
    /// </summary>
    [PublicAPI]
    public sealed class Spectrum : SpectrumBase<double>, IEquatable<Spectrum>
    {
        /// <summary>
        /// Cache of the levels as Tone objects in band order. It is filled either by the
        /// tone-collection constructor or on the first read of Tones, and
        /// GetToneDefinedForFrequency indexes into it by band position.
        /// </summary>
        private IReadOnlyList<Tone> _tones;

        #region Constructors

        /// <summary>
        /// Constructs an all-zero spectrum.
        /// </summary>
        /// <param name="definition">Spectrum definition</param>
        public Spectrum(SpectrumDefinition definition)
            : this(new double[definition.Count], definition, true, true)
        {
        }

        /// <summary>
        /// Constructs a spectrum from the specified frequency levels
        /// </summary>
        /// <param name="frequencyLevels"></param>
        /// <param name="definition"></param>
        public Spectrum(IEnumerable<double> frequencyLevels, SpectrumDefinition definition)
            : this(frequencyLevels.ToArray(), definition, true, true)
        {
        }

        /// <summary>
        /// Initializes a spectrum.
        /// </summary>
        /// <param name="frequencyLevels">
        /// These are not our <see cref="Tone"/> entries because frequency is
        /// not provided.
        /// </param>
        /// <param name="definition">Spectrum definition that tells what frequencies we're working with</param>
        /// <remarks>
        /// This constructor clones the array passed in, making it safe for you to modify frequencyLevels without fear of breaking this spectrum object
        /// </remarks>
        public Spectrum(double[] frequencyLevels, SpectrumDefinition definition)
            : this(frequencyLevels, definition, false)
        {
        }

        /// <summary>
        /// Initializes a spectrum.
        /// </summary>
        /// <param name="frequencyLevels">
        /// These are not our <see cref="Tone"/> entries because frequency is
        /// not provided.
        /// </param>
        /// <param name="definition">Spectrum definition that tells what frequencies we're working with</param>
        /// <param name="skipCloningArray">
        /// If true, assumes that you're done with the array and won't be aliasing it.  This is used internally
        /// within Spectrum (especially by performance-heavy math operations).
        /// </param>
        public Spectrum(double[] frequencyLevels, SpectrumDefinition definition, bool skipCloningArray)
            : this(frequencyLevels, definition, true, skipCloningArray)
        {
        }

        /// <summary>
        /// Every array-based public constructor ends here. The clone-or-alias choice is made in the
        /// base call, before validation runs, so with skipCloningArray false even a rejected array
        /// is copied first. Math operations pass doValidation false because they size their arrays
        /// from the definition they reuse.
        /// </summary>
        private Spectrum(double[] frequencyLevels, SpectrumDefinition definition, bool doValidation, bool skipCloningArray)
            : base(skipCloningArray ? frequencyLevels : frequencyLevels.QuickClone(), definition)
        {
            if (doValidation)
            {
                // An empty array is rejected even when the definition itself has no bands, so a
                // spectrum built through this path always has at least one band.
                if (frequencyLevels.Length == 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(frequencyLevels), "Specified tone collection is improper for this spectrum definition.");
                }
                // Example: 30 levels against a 31-band definition throw here, with the definition
                // named as the faulty argument.
                if (frequencyLevels.Length != definition.Count)
                {
                    var fmt = FormattableString.Invariant($"Spectrum cannot be constructed because there are {frequencyLevels.Length} values passed in, yet the definition requires {definition.Count}.");
                    throw new ArgumentOutOfRangeException(nameof(definition), fmt);
                }
            }
        }

        /// <summary>
        /// Initializes a spectrum.
        /// </summary>
        /// <param name="tones"></param>
        /// <param name="definition"></param>
        public Spectrum(ICollection<Tone> tones, SpectrumDefinition definition)
            : this(
                tones.OrderBy(t => t.Frequency).Select(t => t.Level).ToArray(tones.Count), definition, true)
        {
            // Keeps the caller's tones, in frequency order, so Tones does not rebuild them.
            _tones = tones.OrderBy(t => t.Frequency).ToArray(tones.Count);

            // The base call has already checked that the tone count equals definition.Count; this
            // also requires every frequency of the definition to appear among the tones. Levels
            // were placed in ascending tone-frequency order, so band i receives the level of the
            // i-th lowest tone.
            if (!definition.FrequencySet.IsSubsetOf(_tones.SelectToArray(t => t.Frequency)))
            {
                throw new ArgumentOutOfRangeException(nameof(tones), "Specified tone collection is improper for this spectrum definition.");
            }
        }

        /// <summary>
        /// Initializes a spectrum.
        /// </summary>
        /// <param name="tones"></param>
        /// <param name="definition"></param>
        public Spectrum(IEnumerable<Tone> tones, SpectrumDefinition definition)
            : this(tones.AsCollection(), definition)
        {
        }

        /// <summary>
        /// Constructs a Spectrum from the specified tone collection.  Will automatically create a <see cref="SpectrumDefinition"/> from the frequencies in the specified tone collection.
        /// </summary>
        /// <param name="tones"></param>
        [PublicAPI]
        public Spectrum(IEnumerable<Tone> tones)
            : this(tones, new SpectrumDefinition(tones.Select(t => t.Frequency)))
        {
        }

        /// <summary>
        /// Initializes a spectrum with a single pure tone.
        /// </summary>
        /// <param name="tone"></param>
        public Spectrum(Tone tone)
            : base(new[] { tone.Level }, new SpectrumDefinition(new[] { tone.Frequency }))
        {
        }

        /// <summary>
        /// Puts the same level in every band by going through the IEnumerable constructor, which
        /// materialises and validates the repeated sequence.
        /// </summary>
        public Spectrum(double frequencyLevel, SpectrumDefinition definition)
            : this(Enumerable.Repeat(frequencyLevel, definition.Count), definition)
        {
        }

        #endregion Constructors

        #region Properties

        public IEnumerable<int> Frequencies => Definition.Frequencies;

        public bool IsSingleTone => Definition.IsSingleTone;

        /// <summary>
        /// Copies levels only for frequencies present in both definitions. New bands that the old
        /// definition lacks stay at 0, and old bands that the new definition lacks are dropped;
        /// nothing is interpolated. Example: {100:5, 200:7} adapted to {200, 300} gives {200:7,
        /// 300:0}. If the definitions compare equal, the same instance is returned.
        /// </summary>
        public Spectrum AdaptTo(SpectrumDefinition newDefinition)
        {
            if (newDefinition == Definition) return this;

            var values = new double[newDefinition.Count];
            foreach (var frequency in newDefinition.Frequencies.IntersectSorted(Definition.Frequencies))
            {
                // Each shared frequency is read from this spectrum by frequency and written at
                // that frequency's position in the new definition.
                var index = newDefinition.IndexForFrequency(frequency);
                values[index] = this[frequency];
            }
            // values is a local array that nothing else holds, so it is handed over without a
            // copy.
            return new Spectrum(values, newDefinition, true);
        }

        /// <summary>
        /// Built on first access from the dictionary enumeration, which yields frequency and level
        /// pairs in definition order, and then kept in _tones so that later reads return the same
        /// list.
        /// </summary>
        public IReadOnlyList<Tone> Tones =>
            ThreadSafe.LazyInit(ref _tones, () => this.Select(kvp => new Tone(kvp)).ToArray(Count));

        /// <summary>
        /// Returns null for a frequency that is not a band of this definition, whereas the indexer
        /// throws in that case.
        /// </summary>
        public Tone GetToneDefinedForFrequency(int frequency)
        {
            var index = Definition.GetIndexForFrequencyIfDefined(frequency);
            return index == null ? null : Tones[index.Value];
        }

        /// <summary>
        /// The backing array itself, exposed read-only, so reads are not copied.
        /// </summary>
        public IReadOnlyList<double> Levels => ValuesList;

        #endregion Properties

        #region Interpolation and Extrapolation

        /// <summary>
        /// Straight line through two points, with the x values optionally on a natural-log scale;
        /// the levels are never transformed. Example: (100, 10) and (200, 20) sought at 150 give 15
        /// linearly, and with LogX ln(1.5)/ln(2) ≈ 0.585, so 10 + 5.85 ≈ 15.85. A seeking frequency
        /// outside the pair extends the same line, which is where the extrapolation code gets its
        /// slope.
        /// </summary>
        private static Tone InterpolationHelper(int lowerFrequency, double lowerLevel, int upperFrequency, double upperLevel, int seekingFrequency, bool useLogXInterpolation)
        {
            var a = useLogXInterpolation ? Math.Log(Convert.ToDouble(lowerFrequency)) : Convert.ToDouble(lowerFrequency);
            var b = useLogXInterpolation ? Math.Log(Convert.ToDouble(upperFrequency)) : Convert.ToDouble(upperFrequency);
            var c = useLogXInterpolation ? Math.Log(Convert.ToDouble(seekingFrequency)) : Convert.ToDouble(seekingFrequency);
            var yDiff = upperLevel - lowerLevel;
            var xDiff = b - a;
            var newYValue = lowerLevel + ((yDiff / xDiff) * (c - a));
            return new Tone(seekingFrequency, newYValue);
        }

        private static Tone InterpolationHelper(Tone lower, Tone upper, int seekingFrequency, bool useLogXInterpolation) => InterpolationHelper(lower.Frequency, lower.Level, upper.Frequency, upper.Level, seekingFrequency, useLogXInterpolation);

        /// <summary>
        /// A frequency that is already a band returns that band's level. Frequencies below the
        /// first band or above the last are clamped, and the returned Tone then carries the edge
        /// band's frequency rather than the requested one. Between bands, LogX draws a
        /// log-frequency line, and every other algorithm that is not rejected draws a plain linear
        /// line between the two neighbours.
        /// </summary>
        public Tone InterpolateForFrequency(int frequency, InterpolationAlgorithm algorithm = InterpolationAlgorithm.LogX)
        {
            if (algorithm == InterpolationAlgorithm.AkimaSpline || algorithm == InterpolationAlgorithm.Weighted)
            {
                throw new NotSupportedException("Algorithm is not supported: " + algorithm);
            }

            if (Definition.Frequencies.Contains(frequency)) { return new Tone(frequency, this[frequency]); }
            if (frequency < Definition.Frequencies.First())
            {
                var first = Definition.Frequencies.First();
                return new Tone(first, this[first]);
            }

            if (frequency > Definition.Frequencies.Last())
            {
                var last = Definition.Frequencies.Last();
                return new Tone(last, this[last]);
            }

            // get the surrounding frequencies, and do a LogX interpolation of the dB level
            var previous = Definition.Frequencies.Last(f => f <= frequency);
            // Exact matches and out-of-range frequencies have already returned, so previous lies
            // strictly below and next strictly above. Example: with bands 125, 250 and 500 and
            // frequency 300, previous is 250 and next is 500.
            var next = Definition.Frequencies.First(f => f >= frequency);
            var low = new Tone(previous, this[previous]);
            var high = new Tone(next, this[next]);

            return InterpolationHelper(low, high, frequency, algorithm == InterpolationAlgorithm.LogX);
        }

        /// <summary>
        /// Returns this when the definitions compare equal. A one-band spectrum is spread flat over
        /// every new band, and AkimaSpline takes its own path. Otherwise, frequencies shared with
        /// the old definition keep their levels through AdaptTo, and each other new frequency is
        /// computed from a pair of old bands by GetInterpolatedValue.
        /// </summary>
        public Spectrum AdaptWithInterpolation(SpectrumDefinition newDefinition, InterpolationAlgorithm algorithm = InterpolationAlgorithm.LogX, ExtrapolationMethod extrapolationMethod = ExtrapolationMethod.HorizontalExtension)
        {
            if (newDefinition == Definition) { return this; }
            if (Definition.Count == 1) { return new Spectrum(Enumerable.Repeat(Levels[ 0 ], newDefinition.Count).ToArray(newDefinition.Count), newDefinition, true); }
            if (algorithm == InterpolationAlgorithm.AkimaSpline) { return AdaptWithInterpolationUsingAkima(newDefinition, extrapolationMethod); }

            // Example: 10 bands spread onto 20 give 10·log10(0.5) ≈ -3.01, and 20 bands onto 10
            // give +3.01. The value is computed for every algorithm but is added only for
            // Weighted.
            var loudnessSummationCorrection = 10d * Math.Log10((double)Definition.Count / (double)newDefinition.Count);
            var template = AdaptTo(newDefinition);
            var values = template.Levels.ToArray(template.Levels.Count);
            var newFrequencies = newDefinition.Frequencies.ToArray(newDefinition.Count);
            var originalFrequenciesSet = Definition.FrequencySet;
            var lowFrequency = Definition.Frequencies.First();
            var highFrequency = Definition.Frequencies.Last();
            var highIndex = Definition.Count - 1;
            for (var i = 0; i < newFrequencies.Length; i++)
            {
                // Frequencies the old definition already has keep the level AdaptTo copied; only
                // the others are computed.
                if (!originalFrequenciesSet.Contains(newFrequencies[i]))
                {
                    // For each value in the spectrum, determine the lowest frequency above the specified frequency and the highest frequency below the specified frequency
                    int lower;
                    int upper;
                    // The result of RoundFrequency is used as a key of the old definition in
                    // IndexForFrequency, and the band on the other side of the target completes
                    // the pair. Example: with old bands 100, 200 and 400 and target 300, rounding
                    // to 200 (below, so upper becomes 400) or to 400 (above, so lower becomes 200)
                    // both yield the pair 200 and 400.
                    var previousDefinedFrequency = Definition.RoundFrequency(newFrequencies[i]);
                    if (previousDefinedFrequency < newFrequencies[i])
                    {
                        // Above the top band there is no band further up, so the top two bands
                        // form the pair and their line is extended upward. The low-end branch does
                        // the same with the first two bands. At least two old bands exist here
                        // because the one-band case returned earlier.
                        if (previousDefinedFrequency == highFrequency)
                        {
                            upper = Definition[highIndex];
                            lower = Definition[highIndex - 1];
                        }
                        else
                        {
                            lower = previousDefinedFrequency;
                            upper = Definition[Definition.IndexForFrequency(previousDefinedFrequency) + 1];
                        }
                    }
                    else if (previousDefinedFrequency == lowFrequency)
                    {
                        upper = Definition[1];
                        lower = Definition[0];
                    }
                    else
                    {
                        upper = previousDefinedFrequency;
                        lower = Definition[Definition.IndexForFrequency(previousDefinedFrequency) - 1];
                    }

                    values[i] = GetInterpolatedValue(algorithm, extrapolationMethod, lower, upper, newFrequencies[i], lowFrequency, highFrequency);
                }
            }

            // Weighted interpolation applies the loudness summation correction to every value
            if (algorithm == InterpolationAlgorithm.Weighted)
            {
                for (var i = 0; i < newDefinition.Frequencies.Count(); i++)
                {
                    values[i] += loudnessSummationCorrection;
                }
            }

            return new Spectrum(values, newDefinition, true);
        }

        /// <summary>
        /// previous and next are the pair of old frequencies chosen by the caller; lowFrequency and
        /// highFrequency are the old range. For a target outside that range, the extrapolation
        /// method alone decides and the algorithm is not consulted; inside the range, the algorithm
        /// decides.
        /// </summary>
        private double GetInterpolatedValue(InterpolationAlgorithm algorithm, ExtrapolationMethod extrapolationMethod, int previous, int next, int newFrequency, int lowFrequency, int highFrequency)
        {
            // This straight-line estimate is used for extrapolation and for Linear and LogX;
            // Weighted replaces it with its own linear blend later on. InterpolationCurveFittingPi
            // is this piecewise line between bands, and UsePointwisePiCalculatedValuesToEndsOfSpectrum
            // carries it on past the outer bands.
            var newValue = InterpolationHelper(previous, this[previous], next, this[next], newFrequency, algorithm == InterpolationAlgorithm.LogX).Level;

            // Perform extrapolations and weighted interpolations
            if (newFrequency < lowFrequency)
            {
                // The new value exceeds the realm of the existing spectrum (low range)
                var lowestValue = this[lowFrequency];
                // Example with bands 100:60 and 200:70, a target of 50 and Linear: the line gives
                // 55, HorizontalExtension gives 60, LineFitWithMaximumLimit gives min(60, 55) =
                // 55, and AverageOfLastTwo gives 65. Any other method, such as Quadratic, has no
                // case here and keeps the line value.
                switch (extrapolationMethod)
                {
                    case ExtrapolationMethod.HorizontalExtension:
                        newValue = lowestValue;
                        break;

                    case ExtrapolationMethod.LineFitWithMaximumLimit:
                        newValue = Math.Min(lowestValue, newValue);
                        break;

                    case ExtrapolationMethod.AverageOfLastTwo:
                        newValue = (this[previous] + this[next]) / 2;
                        break;
                }

                return newValue;
            }

            if (newFrequency > highFrequency)
            {
                // The new value exceeds the realm of the existing spectrum (high range)
                var highestValue = this[highFrequency];

                // LineFitWithMaximumLimit lets a falling line through but caps a rising one at the
                // top band's level. Example: bands 400:80 and 800:70 with target 1600 give a
                // linear line value of 50, which is below 70 and is kept.
                switch (extrapolationMethod)
                {
                    case ExtrapolationMethod.HorizontalExtension:
                        newValue = highestValue;
                        break;

                    case ExtrapolationMethod.LineFitWithMaximumLimit:
                        newValue = Math.Min(highestValue, newValue);
                        break;

                    case ExtrapolationMethod.AverageOfLastTwo:
                        newValue = (this[previous] + this[next]) / 2;
                        break;
                }

                return newValue;
            }

            // The PCHIP spline is rebuilt over all bands on every call, so adapting to N new
            // frequencies builds N splines, and the straight-line estimate computed above is
            // discarded.
            if (algorithm == InterpolationAlgorithm.PiecewiseCubicHermiteInterpolation)
            {
                // Shape-preserving piecewise cubic Hermite (PCHIP) through all the bands.
                return CubicSpline.InterpolatePchipSorted(Definition.Frequencies.Select(f => (double)f).ToArray(), Values.ToArray()).Interpolate(newFrequency);
            }

            if (algorithm == InterpolationAlgorithm.CatmullRomSplines)
            {
                // Catmull-Rom tangents: the slope between the two neighbours of each band, one-sided at the ends.
                var x = Definition.Frequencies.Select(f => (double)f).ToArray();
                var y = Values.ToArray();
                // Example tangents for x = 100, 200, 400 and y = 10, 30, 35: k=0 is one-sided,
                // 20/100 = 0.2; k=1 spans both neighbours, 25/300 ≈ 0.083; k=2 is one-sided, 5/200
                // = 0.025.
                var tangents = x.Select((_, k) => (y[Math.Min(k + 1, x.Length - 1)] - y[Math.Max(k - 1, 0)]) / (x[Math.Min(k + 1, x.Length - 1)] - x[Math.Max(k - 1, 0)])).ToArray();
                return CubicSpline.InterpolateHermiteSorted(x, y, tangents).Interpolate(newFrequency);
            }

            // t is the linear fraction of the way from previous to next. Example: with 200 and 400
            // and a target of 300, t = 0.5, giving the mean of the two levels. The caller adds the
            // loudness correction afterwards.
            if (algorithm == InterpolationAlgorithm.Weighted)
            {
                // This would only be a valid option when the range falls within an existing spectrum
                var t = (double)(newFrequency - previous) / (next - previous);
                return (1 - t) * this[previous] + t * this[next];
            }

            return newValue;
        }

        /// <summary>
        /// The spline is built once over all old bands, with frequencies converted to doubles in
        /// definition order. Each new frequency then takes either the spline value or, outside the
        /// old range, the quadratic extrapolation.
        /// </summary>
        private Spectrum AdaptWithInterpolationUsingAkima(SpectrumDefinition newDefinition, ExtrapolationMethod extrapolationMethod)
        {
            // Extract and convert the frequencies to a double before continuing the operation
            var convertedFrequencies = new double[Count];
            var originalFrequencies = Definition.Frequencies.ToList();
            for (var i = 0; i < convertedFrequencies.Length; i++)
            {
                convertedFrequencies[i] = Convert.ToDouble(originalFrequencies[i]);
            }

            // Uses the robust cubic spline from MathNet over all the bands; values past the edges
            // follow the spline, unless Quadratic extrapolation is asked for (three bands or more).
            IInterpolation interp = Interpolate.CubicSplineRobust(convertedFrequencies, Values);
            // With fewer than three bands a parabola cannot be formed, so the spline value is used
            // past the edges as well.
            var quadratic = extrapolationMethod == ExtrapolationMethod.Quadratic && Count > 2;

            var spectrumFrequencies = newDefinition.Frequencies.ToList();
            var newValues = new List<double>(spectrumFrequencies.Count);
            for (var i = 0; i < spectrumFrequencies.Count; i++)
            {
                var x = Convert.ToDouble(spectrumFrequencies[i]);
                if (quadratic && (x < convertedFrequencies[0] || x > convertedFrequencies[Count - 1]))
                {
                    // Lagrange parabola through the three outermost bands on the side of x.
                    var first = x < convertedFrequencies[0] ? 0 : Count - 3;
                    double value = 0;
                    for (var j = first; j < first + 3; j++)
                    {
                        var term = Levels[j];
                        for (var k = first; k < first + 3; k++)
                        {
                            if (k != j) { term *= (x - convertedFrequencies[k]) / (convertedFrequencies[j] - convertedFrequencies[k]); }
                        }
                        value += term;
                    }
                    newValues.Add(value);
                    continue;
                }

                newValues.Add(interp.Interpolate(x));
            }

            // Goes through the validating IEnumerable constructor, which materialises the list and
            // checks its length against the new definition.
            return new Spectrum(newValues, newDefinition);
        }

        #endregion Interpolation and Extrapolation


        /// <summary>
        /// Looks up a level by band position, not by frequency; an out-of-range index fails on the
        /// array access.
        /// </summary>
        public double GetLevel(int index)
        {
            return GetValue(index);
        }

        /// <summary>
        /// A plain arithmetic sum of the levels, with no conversion between decibels and energy.
        /// </summary>
        public double Sum()
        {
            return Values.Sum();
        }

        #region IEquatable members

        public override bool Equals(object obj) => Equals(obj as Spectrum);

        /// <summary>
        /// Two spectra are equal only when their definitions are equal and every level matches
        /// exactly, compared in order with the default double equality, under which NaN equals NaN.
        /// </summary>
        public bool Equals(Spectrum other)
        {
            if (ReferenceEquals(other, null)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            return Definition.Equals(other.Definition) && Values.SequenceEqual(other.Values);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the element-wise hash of the backing array with the definition's hash.
                // unchecked lets the multiplication wrap on overflow instead of throwing, and
                // equal spectra hash alike because both parts come from the compared data.
                return (ValuesHashCode * 397) ^ Definition.GetHashCode();
            }
        }

        private int ValuesHashCode => ((IStructuralEquatable)Values).GetHashCode(EqualityComparer<double>.Default);

        #endregion IEquatable members

        #region Math operations

        /// <summary>
        /// Uses the invariant culture so the decimal separator does not follow the current culture;
        /// example output is [60, 70.5].
        /// </summary>
        public override string ToString()
        {
            return FormattableString.Invariant($"[{string.Join(", ", Values.Select(v => v.ToString(CultureInfo.InvariantCulture)))}]");
        }

        /// <summary>
        /// With "f3", for example, the levels 60 and 70.5 print as [60.000, 70.500].
        /// </summary>
        public string ToString(string doubleFormat)
        {
            return FormattableString.Invariant($"[{string.Join(", ", Values.Select(v => v.ToString(doubleFormat, CultureInfo.InvariantCulture)))}]");
        }

        /// <summary>
        /// Multiplies the two spectra band by band by index and sums the products, once the
        /// definitions are known to match.
        /// </summary>
        public static double DotProduct(Spectrum a, Spectrum b)
        {
            ThrowIfMismatched(a, b, nameof(DotProduct));
            double dotProduct = 0;
            for (var i = 0; i < a.Count; i++) { dotProduct = dotProduct + (a.GetValue(i) * b.GetValue(i)); }
            return dotProduct;
        }

        public static Spectrum SelectMinValues(Spectrum a, Spectrum b)
        {
            ThrowIfMismatched(a, b, nameof(SelectMinValues));
            var values = new double[a.Definition.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = Math.Min(a.GetValue(i), b.GetValue(i));
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        public static Spectrum SelectMaxValues(Spectrum a, Spectrum b)
        {
            ThrowIfMismatched(a, b, nameof(SelectMaxValues));
            var values = new double[a.Definition.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = Math.Max(a.GetValue(i), b.GetValue(i));
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        /// <summary>
        /// Caps each level from above at maxValue.
        /// </summary>
        public static Spectrum CapTopValue(Spectrum a, double maxValue)
        {
            var values = new double[a.Definition.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = Math.Min(a.GetValue(i), maxValue);
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        /// <summary>
        /// Raises the scalar to each level as the exponent. Example: Pow(10, [1, 2]) gives [10,
        /// 100].
        /// </summary>
        public static Spectrum Pow(double x, Spectrum y)
        {
            var values = new double[y.Definition.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = Math.Pow(x, y.GetValue(i));
            }
            return new Spectrum(values, y.Definition, doValidation: false, skipCloningArray: true);
        }

        /// <summary>
        /// Follows Math.Log10 per band, so a level of 0 becomes negative infinity and a negative
        /// level becomes NaN.
        /// </summary>
        public static Spectrum Log10(Spectrum x)
        {
            var values = new double[x.Definition.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = Math.Log10(x.GetValue(i));
            }
            return new Spectrum(values, x.Definition, doValidation: false, skipCloningArray: true);
        }

        /// <summary>
        /// Math.Round without a mode rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public static Spectrum Round(Spectrum a)
        {
            var values = new double[a.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = Math.Round(a.GetValue(i));
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        /// <summary>
        /// Both bounds are inclusive, and the loop stops at the first band above highFrequency,
        /// relying on ascending band order. Example: bands 100, 200 and 400 with the range 150–400
        /// give the levels at 200 and 400.
        /// </summary>
        public IReadOnlyList<double> GetValuesInFrequencyRange(int lowFrequency, int highFrequency)
        {
            var values = new List<double>();
            var frequencies = Frequencies.ToArray();
            for (var i = 0; i < frequencies.Length; i++)
            {
                if (frequencies[i] > highFrequency) break;
                if (lowFrequency <= frequencies[i] && highFrequency >= frequencies[i]) { values.Add(this[frequencies[i]]); }
            }
            return values.AsReadOnly();
        }

        /// <summary>
        /// Results follow the caller's order. Frequencies that are not bands are skipped, and a
        /// repeated frequency yields its level again each time.
        /// </summary>
        public IReadOnlyList<double> GetValuesInFrequencySet(IReadOnlyList<int> frequencies)
        {
            var values = new List<double>();
            foreach (var freq in frequencies)
            {
                double val;
                if (TryGetValue(freq, out val))
                {
                    values.Add(this[freq]);
                }
            }

            return values.AsReadOnly();
        }

        public double GetMaxValue()
        {
            return Levels.Max();
        }

        #endregion Math operations

        #region debugging helpers

        /// <summary>
        /// Lists a definition's frequencies for the mismatch message.
        /// </summary>
        private static string CreateString(SpectrumDefinition definition) =>
            FormattableString.Invariant($"[{string.Join(", ", definition.Frequencies.Select(v => v.ToString(CultureInfo.InvariantCulture)))}]");

        /// <summary>
        /// Returns silently when the definitions compare equal with ==. Otherwise it always throws:
        /// the message reports the two band counts when they differ, or both frequency lists when
        /// only the frequencies differ.
        /// </summary>
        private static void ThrowIfMismatched(Spectrum a, Spectrum b, string opName)
        {
            if (a.Definition == b.Definition) { return; }
            if (a.Definition.Count != b.Definition.Count)
            {
                throw new InvalidOperationException("Spectrum." + opName + ": SpectrumDefinitions do not match.  One of them is " + a.Definition.Count + " points and the other is " + b.Definition.Count + " points.");
            }

            throw new InvalidOperationException("Spectrum." + opName + ": SpectrumDefinitions do not match.  One of them is " + CreateString(a.Definition) + " frequencies and the other is " + CreateString(b.Definition) + " frequencies.");
        }

        #endregion debugging helpers

        #region Operators

        /// <summary>
        /// object.Equals returns true for two nulls and false for one null, and otherwise calls the
        /// overridden Equals, so comparing with null never throws.
        /// </summary>
        public static bool operator ==([CanBeNull] Spectrum a, [CanBeNull] Spectrum b) => Equals(a, b);

        public static bool operator !=(Spectrum a, Spectrum b) => !(a == b);

        public static Spectrum operator +(Spectrum a, Spectrum b)
        {
            ThrowIfMismatched(a, b, "addition");
            var values = new double[a.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = a.GetValue(i) + b.GetValue(i);
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        /// <summary>
        /// Adding zero returns the same instance instead of a copy.
        /// </summary>
        public static Spectrum operator +(Spectrum a, double b)
        {
            if (b == 0) { return a; }
            var values = new double[a.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = a.GetValue(i) + b;
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        public static Spectrum operator +(double a, Spectrum b) => b + a;

        public static Spectrum operator -(Spectrum a)
        {
            var values = new double[a.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = -a.GetValue(i);
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        public static Spectrum operator -(Spectrum a, Spectrum b)
        {
            ThrowIfMismatched(a, b, "subtraction");
            var values = new double[a.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = a.GetValue(i) - b.GetValue(i);
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        public static Spectrum operator -(Spectrum a, double b) => a + (-b);

        /// <summary>
        /// Negates the spectrum and then adds the scalar, giving the scalar minus each level.
        /// Example: 10 - [1, 2] gives [9, 8].
        /// </summary>
        public static Spectrum operator -(double a, Spectrum b) => a + (-b);

        public static Spectrum operator *(Spectrum a, double b)
        {
            var values = new double[a.Count];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = a.GetValue(i) * b;
            }
            return new Spectrum(values, a.Definition, doValidation: false, skipCloningArray: true);
        }

        #endregion Operators
    }

    /// <summary>
    /// Writes the message at Debug level, followed on a new line by the levels formatted to three
    /// decimals.
    /// </summary>
    public static class ExtendCategorizedLoggerWithSpectrum
    {
        public static void Debug(this ICategorizedLogger logger, string message, Spectrum spectrum)
        {
            logger.LogMessage(LogLevel.Debug, message + Environment.NewLine + spectrum.ToString("f3"), null);
        }
    }
}

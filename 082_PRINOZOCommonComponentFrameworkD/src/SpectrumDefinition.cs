/*
 * Holds an ascending, duplicate-free list of frequencies and maps between frequencies and their
 * positions. The constructor removes duplicates, sorts the list and computes a hash that does not
 * depend on order. The frequency-to-index map is filled lazily on the first lookup. Equality
 * compares the sorted lists, and Create returns an equal entry of StandardDefinitions in place of
 * a new instance. A frequency that is not in the list is resolved by binary search:
 * IndexForFrequency gives the nearer neighbour's index, and RoundFrequency gives the nearest
 * frequency value.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public sealed class SpectrumDefinition : IEquatable<SpectrumDefinition>
    {
        private bool _isFrequencyIndexMapInitialized;
        /// <summary>
        /// Until FrequencyIndexMap is first read, every value in this map is 0, so read it only
        /// through that property.
        /// </summary>
        private readonly Dictionary<int, int> _frequencyIndexMap;
        private readonly List<int> _orderedKeys;
        /// <summary>
        /// XOR of the distinct frequencies, so input order and repeats do not change it. {500,
        /// 1000, 500} and {1000, 500} get the same hash.
        /// </summary>
        private readonly int _hash;

        /// <summary>
        /// Only instances listed in StandardDefinitions can be returned. WolaChannelCenters,
        /// WolaChannelCentersWithEndpoints, MecoChannelCenters24 and MaxTargetDslv5 are not listed,
        /// so they are never returned here.
        /// </summary>
        public static SpectrumDefinition Create(IEnumerable<int> frequencies)
        {
            var result = new SpectrumDefinition(frequencies);

            foreach (var standard in StandardDefinitions)
            {
                // all standard SpectrumDefinitions are immutable, so we can safely re-use them to reduce memory usage
                if (result == standard)
                    return standard;
            }

            return result;
        }

        public SpectrumDefinition(params int[] frequencies) : this((IEnumerable<int>)frequencies) { }

        public SpectrumDefinition(IEnumerable<int> frequencies)
        {
            _orderedKeys = new List<int>();
            FrequencySet = new HashSet<int>();
            _frequencyIndexMap = new Dictionary<int, int>();
            _hash = 0;

            foreach (var frequency in frequencies)
            {
                // Repeated frequencies are skipped, so the list, the set and the hash each see
                // every value once.
                if (!_frequencyIndexMap.ContainsKey(frequency))
                {
                    // at this time we do not know the order of the frequency, so just mark it
                    _frequencyIndexMap.Add(frequency, 0);
                    _orderedKeys.Add(frequency);
                    FrequencySet.Add(frequency);
                    unchecked
                    {
                        _hash ^= frequency;
                    }
                }
            }

            // Sorting after the loop gives Frequencies, the indexer and both binary searches the
            // ascending order they rely on.
            _orderedKeys.Sort();
        }

        public IEnumerable<int> Frequencies => _orderedKeys;

        public ISet<int> FrequencySet { get; }

        public bool IsSingleTone => _orderedKeys.Count == 1;

        public bool Equals(SpectrumDefinition other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // Comparing counts first is a cheap early exit. Both lists are sorted and hold no
            // duplicates, so equal sequences mean equal sets.
            if (_orderedKeys.Count != other._orderedKeys.Count)
                return false;

            return Frequencies.SequenceEqual(other.Frequencies);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;

            return Equals(obj as SpectrumDefinition);
        }

        public static bool operator ==(SpectrumDefinition? a, SpectrumDefinition? b)
        {
            if (a is null)
                return b is null;

            return a.Equals(b);
        }

        public static bool operator !=(SpectrumDefinition? a, SpectrumDefinition? b)
        {
            if (a is null)
                return !(b is null);

            return !a.Equals(b);
        }

        /// <summary>
        /// True when each frequency here also appears in other. It is not symmetric, and an empty
        /// definition is compatible with any other.
        /// </summary>
        public bool IsCompatibleWith(SpectrumDefinition other)
        {
            return Frequencies.All(f => other.Frequencies.Contains(f));
        }

        /// <summary>
        /// gets the index for the specified frequency
        /// </summary>
        public int IndexForFrequency(int frequencyKey)
        {
            // Example with keys 500, 1000 and 2000: 1000 returns 1 here. For 1200 the search ends
            // with below 1 and above 2, and the nearer value, 1000, gives index 1.
            var indexIfDefined = GetIndexForFrequencyIfDefined(frequencyKey);

            if (indexIfDefined.HasValue)
                return indexIfDefined.Value;

            // so this is an interpolated spectrum. We need to find the best index...
            int below, above;
            // True only when the search collapses onto a single index. For a frequency that is not
            // in the list, that happens only when there is exactly one key, which gives index 0.
            if (GetSourroundingIndices(frequencyKey, out below, out above))
                return below;

            // find closest one
            var delta1 = Math.Abs(frequencyKey - _orderedKeys[below]);
            var delta2 = Math.Abs(frequencyKey - _orderedKeys[above]);

            if (delta1 < delta2)
                return below;

            return above;
        }

        private Dictionary<int, int> FrequencyIndexMap
        {
            get
            {
                // Replaces the placeholder zeros with each key's position in the sorted list. This
                // happens only once.
                if (!_isFrequencyIndexMapInitialized)
                {
                    for (var i = 0; i < _orderedKeys.Count; i++)
                    {
                        _frequencyIndexMap[_orderedKeys[i]] = i;
                    }

                    _isFrequencyIndexMapInitialized = true;
                }

                return _frequencyIndexMap;
            }
        }

        /// <summary>
        /// Returns the index associated with the specified frequency, if the frequency is an exact match with one of
        /// the keys in the SpectrumDefinition, or returns null otherwise.
        /// </summary>
        public int? GetIndexForFrequencyIfDefined(int frequency)
        {
            if (FrequencyIndexMap.TryGetValue(frequency, out var index))
            {
                return index;
            }

            // not found
            return null;
        }

        /// <summary>
        /// Binary search that narrows below and above until they are adjacent. With Count 0, above
        /// starts at -1 and the loop is skipped.
        /// </summary>
        private bool GetSourroundingIndices(double freq, out int below, out int above)
        {
            above = Count - 1;
            below = 0;
            while (above - below > 1)
            {
                var middle = below + (above - below) / 2;

                var key = _orderedKeys[middle];

                if (key > freq)
                {
                    above = middle;
                }
                else if (key < freq)
                {
                    below = middle;
                }
                else
                {
                    // An exact match collapses both bounds onto that key, which ends the loop.
                    Debug.WriteLine("Probably not the best way how to get values close to table");
                    below = middle;
                    above = middle;
                }
            }

            return below == above;
        }

        /// <summary>
        /// returns frequency value associated with a given index
        /// </summary>
        public int this[int index] => _orderedKeys[index];

        /// <summary>
        /// get the number of frequencies associated with this spectrum definition
        /// </summary>
        public int Count => _orderedKeys.Count;

        /// <summary>
        /// Recursive binary search that returns (distance, frequency) for the nearest key between
        /// low and high. When two distances are equal, the lower frequency wins. Example with keys
        /// 500 and 1000 and frequency 750: the middle key 500 gives (250, 500), the right half
        /// gives (250, 1000), and the tie keeps 500.
        /// </summary>
        private Tuple<int, int> RoundFrequency(int frequency, int low, int high)
        {
            if (low >= high)
            {
                // Reached when one index is left or when the range has crossed over. The clamping
                // in the public overload keeps both indices valid.
                var bestLow = Tuple.Create(Math.Abs(frequency - _orderedKeys[low]), _orderedKeys[low]);
                var bestHigh = Tuple.Create(Math.Abs(frequency - _orderedKeys[high]), _orderedKeys[high]);

                return bestLow.Item1 < bestHigh.Item1 ? bestLow : bestHigh;
            }

            var middle = (high - low) / 2 + low;
            if (_orderedKeys[middle] == frequency)
                return Tuple.Create(0, frequency);

            var best = Tuple.Create(Math.Abs(frequency - _orderedKeys[middle]), _orderedKeys[middle]);
            var other = frequency < _orderedKeys[middle]
                ? RoundFrequency(frequency, low, middle - 1)
                : RoundFrequency(frequency, middle + 1, high);
            if (other.Item1 == best.Item1)
            {
                return other.Item2 < best.Item2 ? other : best;
            }

            return other.Item1 < best.Item1 ? other : best;
        }

        public int RoundFrequency(int frequency)
        {
            // Clamping first stops the recursion from stepping past either end, so 50 is treated
            // as the lowest key. An empty definition throws here.
            frequency = Math.Max(frequency, _orderedKeys[0]);
            frequency = Math.Min(_orderedKeys[_orderedKeys.Count - 1], frequency);
            return RoundFrequency(frequency, 0, _orderedKeys.Count - 1).Item2;
        }

        /// <summary>
        /// Consistent with Equals, because equal definitions hold the same distinct values.
        /// </summary>
        public override int GetHashCode()
        {
            return _hash;
        }

        #region Static equivalents, to support Spectrum.Defintion

        public static SpectrumDefinition Broadband16 = new SpectrumDefinition(new[] { 200, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000, 5500, 6000, 6500, 7000, 7500 });
        public static SpectrumDefinition WolaChannelCenters = new SpectrumDefinition(new[] { 156, 625, 1250, 1875, 2500, 3125, 3750, 4375, 5000, 5625, 6250, 6875, 7500, 8125, 8750, 9375 });
        public static SpectrumDefinition WolaChannelCentersWithEndpoints = new SpectrumDefinition( new[] { 100, 156, 468, 781, 1094, 1406, 1718, 2031, 2344, 2654, 2969, 3281, 3594, 3906, 4219, 4531, 4844, 5156, 5625, 6250, 6875, 7500, 8125, 8750, 9375, 10000 });
        public static SpectrumDefinition MecoChannelCenters24 = new SpectrumDefinition(new[] { 156, 468, 781, 1094, 1406, 1718, 2031, 2344, 2656, 2969, 3281, 3594, 3906, 4219, 4531, 4844, 5156, 5625, 6250, 6875, 7500, 8125, 8750, 9375 });
        public static SpectrumDefinition Broadband24 = new SpectrumDefinition(new[] { 200, 500, 800, 1100, 1400, 1700, 2000, 2300, 2700, 3000, 3300, 3600, 3900, 4200, 4500, 4800, 5200, 5600, 6300, 6900, 7500, 8100, 8800, 9400 });
        /// <summary>
        /// 100, 200, … up to 8000, which is 80 values.
        /// </summary>
        public static SpectrumDefinition Broadband80 = new SpectrumDefinition( Enumerable.Range( 1, 80 ).Select( ix => ix * 100 ) );
        public static SpectrumDefinition Broadband83 = new SpectrumDefinition(new [] { 100, 125, 200, 250, 300, 400, 500, 600, 700, 750, 800, 900, 1000, 1100, 1200, 1300, 1400, 1500, 1600, 1700, 1800, 1900, 2000, 2100, 2200, 2300, 2400, 2500, 2600, 2700, 2800, 2900, 3000, 3100, 3200, 3300, 3400, 3500, 3600, 3700, 3800, 3900, 4000, 4100, 4200, 4300, 4400, 4500, 4600, 4700, 4800, 4900, 5000, 5100, 5200, 5300, 5400, 5500, 5600, 5700, 5800, 5900, 6000, 6100, 6200, 6300, 6400, 6500, 6600, 6700, 6800, 6900, 7000, 7100, 7200, 7300, 7400, 7500, 7600, 7700, 7800, 7900, 8000 });
        /// <summary>
        /// 100 to 10000 in steps of 100.
        /// </summary>
        public static SpectrumDefinition Broadband100 = new SpectrumDefinition(Enumerable.Range( 1, 100).Select( ix => ix * 100 ) );
        public static SpectrumDefinition ThirdOctave = new SpectrumDefinition(new [] { 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000});
        public static SpectrumDefinition Audiogram11 = new SpectrumDefinition(new[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 });
        /// <summary>
        /// Starts at 4 × 25 = 100 and rises in steps of 25 to 320 × 25 = 8000, which is 317 values.
        /// </summary>
        public static SpectrumDefinition Broadband317 = new SpectrumDefinition(Enumerable.Range(4, 317).Select(ix => ix * 25));
        public static SpectrumDefinition MaxTargetDslv5 = new SpectrumDefinition(new [] { 250, 500, 1000, 1500, 2000, 3000, 4000 });
        public static SpectrumDefinition Empty = new SpectrumDefinition(new int[] { });

        /// <summary>
        /// The candidates that Create checks, in this order. Static fields are initialized in the
        /// order they appear in the text, so every definition above already exists when this array
        /// is built.
        /// </summary>
        public static SpectrumDefinition[] StandardDefinitions =
        {
            Broadband16,
            Broadband24,
            Broadband80,
            Broadband83,
            Broadband100,
            Broadband317,
            Audiogram11,
            ThirdOctave,
            Empty
        };

        #endregion
    }
}

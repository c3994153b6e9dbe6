/*
 * Stores one value per band of a SpectrumDefinition and exposes it as a read-only dictionary keyed
 * by integer frequency, with every frequency lookup resolved through the definition to an array
 * index.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data
{
    [PublicAPI]
    public class SpectrumBase<T> : IReadOnlyDictionary<int, T>
    {
        /// <summary>
        /// Held exactly as passed in, with no copy made; position i belongs to the definition's
        /// i-th frequency.
        /// </summary>
        private readonly T[] _values;

        private SpectrumBase(SpectrumDefinition spectrumDefinition)
        {
            Definition = spectrumDefinition;
        }

        protected SpectrumBase(T[] values, SpectrumDefinition spectrumDefinition)
            : this(spectrumDefinition)
        {
            _values = values;
        }

        public SpectrumDefinition Definition { get; }

        public int Count => Definition.Count;

        public bool ContainsKey(int key) => Definition.Frequencies.Contains(key);

        public bool TryGetValue(int key, out T value)
        {
            if (Definition.Frequencies.Contains(key))
            {
                value = this[key];
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Throws for a frequency the definition does not contain instead of returning a default
        /// value; TryGetValue is the non-throwing alternative.
        /// </summary>
        public virtual T this[int frequency]
        {
            get
            {
                var index = Definition.GetIndexForFrequencyIfDefined(frequency);
                if (index == null) { throw new ArgumentOutOfRangeException(nameof(frequency), FormattableString.Invariant($"Frequency {frequency} is not contained in this spectrum")); }
                return _values[index.Value];
            }
        }

        public T GetValue(int index) => _values[index];

        public IEnumerable<int> Keys => Definition.Frequencies;

        public IEnumerable<T> Values => ValuesList;

        /// <summary>
        /// Returns the backing array itself behind a read-only interface, so the values are not
        /// copied.
        /// </summary>
        public IReadOnlyList<T> ValuesList => _values;

        public IEnumerator<KeyValuePair<int, T>> GetEnumerator()
        {
            return Definition.Frequencies
                .Select(frequency => new KeyValuePair<int, T>(frequency, this[frequency])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

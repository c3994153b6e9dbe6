/*
 * Stores partial parameter data, where each ParameterIdentifier key maps to an inner dictionary
 * from an int index to a value. Every dictionary member forwards to one ConcurrentDictionary
 * created in the constructor, so keys match under ParameterIdentifier equality, which compares
 * context and name case-insensitively. Keys and Values return list copies taken at the time of the
 * call.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public class PartialInstrumentValues : IPartialInstrumentValues
    {
        /// <summary>
        /// Typed as IDictionary, so Add and Remove reach the ConcurrentDictionary through its
        /// interface implementations rather than TryAdd or TryRemove.
        /// </summary>
        private readonly IDictionary<ParameterIdentifier, IDictionary<int, object>> _partialParameterData;

        /// <summary>
        /// Chains to the capacity constructor with an initial capacity of 31.
        /// </summary>
        public PartialInstrumentValues()
            : this(31)
        {
        }

        public PartialInstrumentValues(int capacity)
        {
            _partialParameterData =
                new ConcurrentDictionary
                    <ParameterIdentifier, IDictionary<int, object>>(
                    ConcurrentDictionaryExtensions.DefaultConcurrencyLevel, capacity);
        }

        /// <summary>
        /// ConcurrentDictionary copies the pairs and throws ArgumentException if two of them share
        /// a key.
        /// </summary>
        public PartialInstrumentValues([NotNull] IEnumerable<KeyValuePair<ParameterIdentifier, IDictionary<int, object>>> collection)
        {
            _partialParameterData = new ConcurrentDictionary
                    <ParameterIdentifier, IDictionary<int, object>>(collection.ThrowIfNull(nameof(collection)));
        }
        #region IDictionary implementation
        /// <summary>
        /// Reading a missing key throws KeyNotFoundException, while assigning adds the key or
        /// replaces its inner dictionary.
        /// </summary>
        public IDictionary<int, object> this[ParameterIdentifier key]
        {
            get => _partialParameterData[key];
            set => _partialParameterData[key] = value;
        }

        /// <summary>
        /// ToList hands the caller a snapshot, so later adds or removals do not show in the
        /// returned collection.
        /// </summary>
        public ICollection<ParameterIdentifier> Keys => _partialParameterData.Keys.ToList();

        public ICollection<IDictionary<int, object>> Values => _partialParameterData.Values.ToList();

        public int Count => _partialParameterData.Count;

        public bool IsReadOnly => _partialParameterData.IsReadOnly;

        /// <summary>
        /// Goes through the collection Add, which throws ArgumentException when the key is already
        /// present instead of overwriting it.
        /// </summary>
        public void Add(ParameterIdentifier key, IDictionary<int, object> value)
        {
            _partialParameterData.Add(new KeyValuePair<ParameterIdentifier, IDictionary<int, object>>(key, value));
        }

        public void Add(KeyValuePair<ParameterIdentifier, IDictionary<int, object>> item)
        {
            _partialParameterData.Add(item);
        }

        public void Clear()
        {
            _partialParameterData.Clear();
        }

        public bool Contains(KeyValuePair<ParameterIdentifier, IDictionary<int, object>> item)
        {
            return _partialParameterData.Contains(item);
        }

        public bool ContainsKey(ParameterIdentifier key)
        {
            return _partialParameterData.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<ParameterIdentifier, IDictionary<int, object>>[] array, int arrayIndex)
        {
            _partialParameterData.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The ConcurrentDictionary enumerator does not throw when entries change during the loop,
        /// and the loop may or may not see those changes.
        /// </summary>
        public IEnumerator<KeyValuePair<ParameterIdentifier, IDictionary<int, object>>> GetEnumerator()
        {
            return _partialParameterData.GetEnumerator();
        }

        public bool Remove(ParameterIdentifier key)
        {
            return _partialParameterData.Remove(key);
        }

        public bool Remove(KeyValuePair<ParameterIdentifier, IDictionary<int, object>> item)
        {
            return _partialParameterData.Remove(item);
        }

        public bool TryGetValue(ParameterIdentifier key, out IDictionary<int, object> value)
        {
            return _partialParameterData.TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Gives the same result as ContainsKey and checks only the key, not the inner dictionary.
        /// </summary>
        public bool Contains(ParameterIdentifier parameterId) => ContainsKey(parameterId);
    }
}

/*
 * Stores parameter values keyed by ParameterIdentifier in a ConcurrentDictionary and exposes them
 * as an IDictionary by forwarding each member to that store. AddRange adds merge rules on top of
 * this. Adding a whole parameter drops its stored single elements, which are keys with the same
 * Context and Name but with an Element. Adding one element of a stored whole parameter writes into
 * that parameter's list. Serialization goes through ParameterValues, which hands the whole content
 * to the converter chosen at construction, in both directions. ToString renders the entries with
 * InstrumentValuesFormatter.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Contains a set of parameter names and their values.
    /// </summary>
    [ProtoContract(IgnoreListHandling = true)]
    [ProtoInclude(11, typeof (AnchoredInstrumentValues))]
    [ProtoInclude(12, typeof (DigitalInstrumentValues))]
    [JsonObject(MemberSerialization.OptIn)]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public abstract class InstrumentValues : IDictionary<ParameterIdentifier, object>, IContainsParameterName
    {
        /// <summary>
        /// Initial capacity used by the constructors that take no capacity argument.
        /// </summary>
        internal const int DefaultCapacity = 31;

        /// <summary>
        /// Backing store for every dictionary member; it is created once in the constructor and
        /// never replaced.
        /// </summary>
        readonly IDictionary<ParameterIdentifier, object> _parameterData;

        /// <summary>
        /// Data holding the parameter values keyed by parameter name.
        /// </summary>
        [Obsolete("The InstrumentValues object itself now supports IDictionary behavior", false)]
        public IDictionary<ParameterIdentifier, object> ParameterData
        {
            get
            {
                // Returns a new Dictionary copy, so edits made to the returned object do not reach
                // this instance.
                return _parameterData.ToDictionary(p => p.Key, p => p.Value);
            }
            set
            {
                // Replaces the content by clearing first and then merging the new pairs under
                // AddRange's rules.
                _parameterData.Clear();
                AddRange(value);
            }
        }

        protected InstrumentValues() : this(DefaultCapacity)
        {
        }

        protected InstrumentValues(IInstrumentValuesConverter instrumentValuesConverterOverride) : this(DefaultCapacity, instrumentValuesConverterOverride)
        {
        }

        protected InstrumentValues(int capacity)
        {
            // The concurrency level comes from ConcurrentDictionaryExtensions; capacity only
            // presizes the table and does not limit how many entries it can hold.
            _parameterData = new ConcurrentDictionary<ParameterIdentifier, object>(ConcurrentDictionaryExtensions.DefaultConcurrencyLevel, capacity);
            _instrumentValuesConverter = InstrumentValuesConverter.Common;
        }
        protected InstrumentValues(int capacity, IInstrumentValuesConverter instrumentValuesConverterOverride)
        {
            _parameterData = new ConcurrentDictionary<ParameterIdentifier, object>(ConcurrentDictionaryExtensions.DefaultConcurrencyLevel, capacity);
            // A null override falls back to InstrumentValuesConverter.Common, the same converter
            // the constructors without an override use.
            _instrumentValuesConverter = instrumentValuesConverterOverride ?? InstrumentValuesConverter.Common;
        }

        protected InstrumentValues(IEnumerable<KeyValuePair<ParameterIdentifier, object>> collection)
        {
            // The ConcurrentDictionary constructor throws ArgumentException if the collection
            // holds the same key twice.
            _parameterData = new ConcurrentDictionary<ParameterIdentifier, object>(collection.ThrowIfNull("collection"));
            _instrumentValuesConverter = InstrumentValuesConverter.Common;
        }

        protected InstrumentValues(IEnumerable<KeyValuePair<ParameterIdentifier, object>> collection, IInstrumentValuesConverter instrumentValuesConverterOverride)
        {
            _parameterData = new ConcurrentDictionary<ParameterIdentifier, object>(collection.ThrowIfNull("collection"));
            _instrumentValuesConverter = instrumentValuesConverterOverride ?? InstrumentValuesConverter.Common;
        }

        /// <summary>
        /// Merges pairs one at a time against what is stored at that moment, so later pairs in the
        /// same collection see the effect of earlier ones. An exact key match is overwritten. A key
        /// without Element removes stored single elements of the same Context and Name. A key with
        /// Element is written into a stored whole parameter's list if one exists, and is otherwise
        /// stored under its own key.
        /// </summary>
        protected void AddRange(IEnumerable<KeyValuePair<ParameterIdentifier, object>> collection)
        {
            collection.ThrowIfNull("collection");

            foreach (var pair in collection)
            {
                // An exact key match wins before any element handling, so this case does no
                // removal and no list update.
                if (Contains(pair.Key))
                {
                    this[pair.Key] = pair.Value;
                    continue;
                }

                // HACK: change to an LPI value, but we have previously provided an SPI?
                if (!pair.Key.Element.HasValue)
                {
                    // need to delete existing SPI's that are part of this LPI
                    foreach (var key in Keys)
                    {
                        // Keys returns a List copy, so removing entries inside this loop does not
                        // disturb the enumeration; only element keys with matching Context and
                        // Name are removed.
                        if (key.Element.HasValue)
                        {
                            if (key.Context == pair.Key.Context && key.Name == pair.Key.Name)
                            {
                                Remove(key);
                            }
                        }
                    }

                    // Stored after the matching element keys have been removed.
                    this[pair.Key] = pair.Value;
                    continue;
                }

                var done = false;

                // HACK: we're providing an SPI value, but the LPI already exists
                foreach (var key in Keys)
                {
                    if (!key.Element.HasValue)
                    {
                        // if key matches this parameter (excluding element)
                        if (key.Context == pair.Key.Context && key.Name == pair.Key.Name)
                        {
                            // Example: a stored key without Element holds the list [1, 2, 3]; an
                            // incoming pair for element 1 with value 9 leaves the list as [1, 9,
                            // 3] and adds no new key.
                            var existing = this[key];

                            // ensure existing is mutable (IList)
                            if (!(existing is IList list)) throw new InvalidOperationException("InstrumentValues.AddRange does not support overwriting part of an LPI parameter of type " + existing.GetType().Name + " with a single element of that parameter: " + pair.Key);

                            // Element serves directly as the list index, and the stored list
                            // object is changed in place.
                            list[pair.Key.Element.Value] = pair.Value;

                            done = true;

                            // Only the first matching whole parameter is updated.
                            break;
                        }
                    }
                }

                // No whole parameter matched, so the element is stored under its own key.
                if (!done)
                {
                    this[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Set by every constructor; ParameterValues uses it for both reading and writing.
        /// </summary>
        private readonly IInstrumentValuesConverter _instrumentValuesConverter;

        /// <summary>
        /// The class opts in to serialization by attribute, so this property is what protobuf,
        /// Json.NET and YAXLib read and write for the parameter entries.
        /// </summary>
        [ProtoMember(1), JsonProperty, YAXSerializableField]
        protected internal List<ParameterValueEntity> ParameterValues
        {
            get
            {
                // An empty instance yields null rather than an empty list.
                if (!this.Any())
                    return null;

                return _instrumentValuesConverter
                    .ConvertInstrumentValuesToParameterValueEntities(this);
            }
            set
            {
                // Clears before converting, so a deserialized value replaces the existing entries
                // instead of merging with them; a null value leaves the instance empty.
                Clear();
                if (value != null)
                    _instrumentValuesConverter
                        .ConvertParameterValueEntitiesToInstrumentValues(value, this);
            }
        }

        /// <summary>
        /// Ensures that all of the specified parameters are in the InstrumentValues.
        /// </summary>
        public bool Contains(IEnumerable<ParameterIdentifier> parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            // Uses ContainsKey as the predicate, so an empty sequence returns true.
            return parameters.All(ContainsKey);
        }

        /// <summary>
        /// Determines if the specified parameter exists in this instrument value state.
        /// </summary>
        /// <returns><c>True</c> if the state contains the specified parameter, otherwise <c>False</c>.</returns>
        public bool Contains(ParameterIdentifier parameterId)
        {
            return ContainsKey(parameterId);
        }

        public override string ToString()
        {
            return InstrumentValuesFormatter.FormatInstrumentValues(this);
        }

        #region IDictionary implementation

        public void Add(KeyValuePair<ParameterIdentifier, object> item)
        {
            // ConcurrentDictionary's explicit Add throws ArgumentException if the key already
            // exists, unlike the indexer setter, which overwrites.
            _parameterData.Add(item);
        }

        public void Clear()
        {
            _parameterData.Clear();
        }

        public bool Contains(KeyValuePair<ParameterIdentifier, object> item)
        {
            // Matches only when both the key and the value are equal.
            return _parameterData.Contains(item);
        }

        public void CopyTo(KeyValuePair<ParameterIdentifier, object>[] array, int arrayIndex)
        {
            _parameterData.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<ParameterIdentifier, object> item)
        {
            // Removes the entry only when the stored value equals item's value.
            return _parameterData.Remove(item);
        }

        public int Count => _parameterData.Count;
        /// <summary>
        /// False for the ConcurrentDictionary backing store.
        /// </summary>
        public bool IsReadOnly => _parameterData.IsReadOnly;

        public bool ContainsKey(ParameterIdentifier key)
        {
            return _parameterData.ContainsKey(key);
        }

        public void Add(ParameterIdentifier key, object value)
        {
            _parameterData.Add(key, value);
        }

        public bool Remove(ParameterIdentifier key)
        {
            return _parameterData.Remove(key);
        }

        public bool TryGetValue(ParameterIdentifier key, out object value)
        {
            return _parameterData.TryGetValue(key, out value);
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key; the setter adds or overwrites
        /// directly and does not apply AddRange's merge rules.
        /// </summary>
        public object this[ParameterIdentifier key] { get => _parameterData[key]; set => _parameterData[key] = value; }

        /// <summary>
        /// Returns a List copy taken at call time, so callers may change the dictionary while
        /// iterating over the result; Values works the same way.
        /// </summary>
        public ICollection<ParameterIdentifier> Keys => _parameterData.Keys.ToList();

        public ICollection<object> Values => _parameterData.Values.ToList();

        public IEnumerator<KeyValuePair<ParameterIdentifier, object>> GetEnumerator()
        {
            // The ConcurrentDictionary enumerator does not throw if entries change during
            // enumeration, and it may or may not show those changes.
            return _parameterData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}

/*
 * Keeps two dictionaries in step: one maps a parameter identifier to its MirroredParameterPair,
 * the other maps each key enumerated from that pair back to the identifier. AddMapping and
 * RemoveMapping change both dictionaries together. The two indexers each read one direction and
 * throw on unknown input. Contains answers the same questions without throwing.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    public sealed class BidirectionalParameterMap
    {
        /// <summary>
        /// Capacity only presizes both dictionaries and does not limit how many mappings can be
        /// added.
        /// </summary>
        public BidirectionalParameterMap(int capacity = 3)
        {
            _toPair = new Dictionary<ParameterIdentifier, MirroredParameterPair>(capacity);
            _toName = new Dictionary<ParameterKey, ParameterIdentifier>(capacity);
        }

        public IEnumerable<ParameterKey> AllParameterKeys => _toName.Keys;

        public IEnumerable<MirroredParameterPair> AllMirroredParameterPairs => _toPair.Values;

        public IEnumerable<ParameterIdentifier> AllParameterNames => _toPair.Keys;

        public void AddMapping(ParameterIdentifier parameterId, MirroredParameterPair mirroredParameterPair)
        {
            // The null check runs before either dictionary is written, so a rejected call leaves
            // the map unchanged.
            if(mirroredParameterPair == null) throw new ArgumentNullException(nameof(mirroredParameterPair));

            // Keys are written first, by assignment, so a key already mapped to another identifier
            // is reassigned to this one rather than throwing.
            foreach(var key in mirroredParameterPair) _toName[key] = parameterId;
            _toPair[parameterId] = mirroredParameterPair;
        }

        public void RemoveMapping(ParameterIdentifier parameterId)
        {
            // Removing an identifier that was never added is a silent no-op.
            if(!_toPair.ContainsKey(parameterId)) return;

            var mirror = _toPair[parameterId];
            _toPair.Remove(parameterId);

            // Only the keys enumerated from the stored pair are removed from the reverse
            // dictionary.
            foreach(var key in mirror) _toName.Remove(key);
        }

        public MirroredParameterPair this[ParameterIdentifier parameterId]
        {
            get
            {
                // Unknown identifiers raise ArgumentException naming the identifier, not the
                // dictionary's KeyNotFoundException.
                if(!_toPair.ContainsKey(parameterId)) throw new ArgumentException("No parameter exists with the name: " + parameterId, nameof(parameterId));

                return _toPair[parameterId];
            }
        }

        public ParameterIdentifier this[ParameterKey parameterKey]
        {
            get
            {
                // The null check comes first because Dictionary.ContainsKey would otherwise throw
                // its own ArgumentNullException.
                if(parameterKey == null) throw new ArgumentNullException(nameof(parameterKey));
                if(!_toName.ContainsKey(parameterKey)) throw new ArgumentException("No parameter exists with the key: " + parameterKey, nameof(parameterKey));
                return _toName[parameterKey];
            }
        }

        public bool Contains(ParameterIdentifier parameterId) => _toPair.ContainsKey(parameterId);

        public bool Contains(ParameterKey parameterKey) => _toName.ContainsKey(parameterKey);

        private readonly Dictionary<ParameterIdentifier, MirroredParameterPair> _toPair;
        private readonly Dictionary<ParameterKey, ParameterIdentifier> _toName;
    }
}

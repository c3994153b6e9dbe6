/*
 * Exposes a BidirectionalParameterMap through IParameterMap and IContainsParameterName by
 * forwarding each member to it. Adding, removing, lookup and the exceptions thrown all follow that
 * inner map's rules.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    public sealed class ParameterMap : IParameterMap, IContainsParameterName
    {
        /// <summary>
        /// Capacity only presizes the inner dictionaries.
        /// </summary>
        public ParameterMap(int capacity = 3) => _map = new BidirectionalParameterMap(capacity);

        public IEnumerable<ParameterKey> AllParameterKeys { get { return _map.AllParameterKeys; } }

        public IEnumerable<MirroredParameterPair> AllMirroredParameterPairs { get { return _map.AllMirroredParameterPairs; } }

        /// <summary>
        /// These are the identifiers that currently have a mirrored pair, that is, the inner map's
        /// forward keys.
        /// </summary>
        public IEnumerable<ParameterIdentifier> AllSimpleParameterNames { get { return _map.AllParameterNames; } }

        public void AddMapping(ParameterIdentifier parameterId, MirroredParameterPair mirroredParameterPair) => _map.AddMapping(parameterId, mirroredParameterPair);

        public void RemoveMapping(ParameterIdentifier parameterId) => _map.RemoveMapping(parameterId);

        public MirroredParameterPair this[ParameterIdentifier parameterId] { get { return _map[parameterId]; } }

        public ParameterIdentifier this[ParameterKey parameterKey] { get { return _map[parameterKey]; } }

        public bool Contains(ParameterIdentifier parameterId) => _map.Contains(parameterId);

        public bool Contains(ParameterKey parameterKey) => _map.Contains(parameterKey);

        private readonly BidirectionalParameterMap _map;
    }
}

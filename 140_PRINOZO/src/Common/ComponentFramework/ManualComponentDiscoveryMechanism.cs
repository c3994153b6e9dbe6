/*
 * Serves a fixed set of factories and known serialization types, taken at construction, and
 * returns the same lists on every call with no loading or filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A discovery mechanism populated through code with the factories to offer.
    /// </summary>
    public class ManualComponentDiscoveryMechanism<TFactory, TContext> : ComponentDiscoveryMechanism<TFactory, TContext>
        where TFactory : ComponentFactory<TContext>
    {
        private readonly IReadOnlyList<TFactory> _componentsToUse;
        private readonly IReadOnlyList<Type> _serializationKnownTypes;

        public ManualComponentDiscoveryMechanism(IEnumerable<TFactory> componentsToUse, IEnumerable<Type> serializationKnownTypes = null)
        {
            // ToList takes a snapshot, so later changes to the passed sequence are not seen; a
            // null sequence throws ArgumentNullException.
            _componentsToUse = (componentsToUse ?? throw new ArgumentNullException(nameof(componentsToUse))).ToList();
            // Known types are optional; null becomes an empty list.
            _serializationKnownTypes = (serializationKnownTypes ?? Enumerable.Empty<Type>()).ToList();
        }

        public override IEnumerable<TFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            // onLoadError is never called, since nothing is loaded here.
            return _componentsToUse;
        }

        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return _serializationKnownTypes;
        }
    }
}

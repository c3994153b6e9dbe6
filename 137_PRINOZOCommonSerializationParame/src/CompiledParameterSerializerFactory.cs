/*
 * Caches serializers per type in two concurrent dictionaries, one for typed serializers and one
 * for dynamic ones, and exposes a shared instance, so a type's serializer is built once per
 * factory and reused across threads.
 */
using System;
using System.Collections.Concurrent;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization.Parameters.Compiled
{
    /// <summary>
    /// Hands out <see cref="CompiledParameterSerializer{T}"/>s, one per type, so each type's compiled
    /// delegates are built once.
    /// </summary>
    public class CompiledParameterSerializerFactory : ParameterSerializerFactory
    {
        private static CompiledParameterSerializerFactory _common;

        /// <summary>
        /// Values are stored as object because each entry has a different T. ParameterSerializerFor
        /// casts them back, and the cast holds because only it adds entries, each keyed by
        /// typeof(T).
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> _serializers = new ConcurrentDictionary<Type, object>();

        private readonly ConcurrentDictionary<Type, CompiledDynamicParameterSerializer> _dynamicSerializers = new ConcurrentDictionary<Type, CompiledDynamicParameterSerializer>();

        public static CompiledParameterSerializerFactory Common => ThreadSafe.LazyInit(ref _common);

        /// <inheritdoc />
        public override IParameterSerializer<T> ParameterSerializerFor<T>()
        {
            // GetOrAdd may run the factory lambda more than once when threads race, but only one
            // result is stored and returned to all callers.
            return (IParameterSerializer<T>)_serializers.GetOrAdd(typeof(T), _ => new CompiledParameterSerializer<T>());
        }

        /// <inheritdoc />
        public override IDynamicParameterSerializer DynamicParameterSerializerFor(Type type)
        {
            return _dynamicSerializers.GetOrAdd(type, t => new CompiledDynamicParameterSerializer(t));
        }
    }
}

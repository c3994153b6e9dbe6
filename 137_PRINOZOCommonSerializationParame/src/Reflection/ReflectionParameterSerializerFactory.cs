using System;
using System.Collections.Concurrent;

namespace PRINOZO.Common.Serialization.Parameters.Reflection
{
    /// <summary>
    /// Hands out <see cref="ReflectionParameterSerializer{T}"/>s, which read and write members through
    /// reflection and so need no run-time code generation.
    /// </summary>
    public class ReflectionParameterSerializerFactory : ParameterSerializerFactory
    {
        private readonly ConcurrentDictionary<Type, ReflectionParameterSerializer> _serializers = new ConcurrentDictionary<Type, ReflectionParameterSerializer>();

        /// <inheritdoc />
        public override IParameterSerializer<T> ParameterSerializerFor<T>() => new ReflectionParameterSerializer<T>(DynamicParameterSerializerFor(typeof(T)));

        /// <inheritdoc />
        public override IDynamicParameterSerializer DynamicParameterSerializerFor(Type type) => _serializers.GetOrAdd(type, t => new ReflectionParameterSerializer(t, null));
    }
}

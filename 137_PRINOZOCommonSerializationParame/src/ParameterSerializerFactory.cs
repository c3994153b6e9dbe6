using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Serialization.Parameters
{
    /// <summary>
    /// Hands out parameter serializers; a firmware control carries one as a component, and its kind decides
    /// how the serializers do their work.
    /// </summary>
    public abstract class ParameterSerializerFactory
    {
        /// <summary>Returns the serializer for <typeparamref name="T"/>.</summary>
        public abstract IParameterSerializer<T> ParameterSerializerFor<T>();

        /// <summary>Returns the serializer for <paramref name="type"/>.</summary>
        public abstract IDynamicParameterSerializer DynamicParameterSerializerFor(Type type);

        /// <summary>
        /// Creates a <typeparamref name="T"/> and sets its members from <paramref name="parameters"/>.
        /// </summary>
        public T DeserializeFromParameters<T>(IDictionary<ParameterIdentifier, object> parameters) where T : new()
        {
            var obj = new T();
            ParameterSerializerFor<T>().DeserializeParametersInto(parameters, obj);
            return obj;
        }
    }
}

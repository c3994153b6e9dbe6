using System;
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Serializer of the values of exactly type <typeparamref name="T"/>, under one type key; a
    /// list of them reads back as a list of <typeparamref name="T"/> (what the list-valued parameter value providers take).
    /// </summary>
    public abstract class ParameterValueElementSerializerBase<T> : IParameterValueElementSerializer
    {
        protected abstract string TypeKey { get; }

        protected abstract string Serialize(object value);

        public abstract object Deserialize(string valueAsString, string typeKey);

        public bool SupportsType(Type type) => type == typeof(T);

        public bool SupportsTypeKey(string typeKey) => string.Equals(typeKey, TypeKey, StringComparison.Ordinal);

        public string Serialize(object value, out string typeKey)
        {
            typeKey = TypeKey;
            return Serialize(value);
        }

        public object ConvertEnumerable(IEnumerable<object> elements, int count)
        {
            var result = new List<T>(count);
            foreach (var element in elements)
            {
                result.Add((T)element);
            }

            return result;
        }
    }
}

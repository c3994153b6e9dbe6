using System;
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Serializer of the values of exactly type <typeparamref name="T"/>, under one type key; a
    /// list of them reads back as a <typeparamref name="T"/> array.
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
            var result = new T[count];
            var index = 0;
            foreach (var element in elements)
            {
                result[index++] = (T)element;
            }

            return result;
        }
    }
}

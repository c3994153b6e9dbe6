using PRINOZO.Common.Extensions.System;
using System;
using System.Globalization;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Value serializer for values that are <see cref="IConvertible"/> and can be converted to\from
    /// their corresponding string literal using <see cref="Convert"/> and <see cref="CultureInfo.InvariantCulture"/>.
    /// </summary>
    /// <typeparam name="T">The type of the value to serialize.</typeparam>
    public class ConvertibleParameterValueSerializer<T> : ParameterValueElementSerializerBase<T> where T : IConvertible
    {
        public ConvertibleParameterValueSerializer(string typeKey)
        {
            TypeKey = typeKey.ThrowIfNullOrEmpty(nameof(typeKey));
        }

        protected override string TypeKey { get; }

        /// <summary>
        /// Converts using the invariant culture so stored text does not depend on the machine
        /// locale, e.g. 1.5 is always written as "1.5".
        /// </summary>
        protected override string Serialize(object value)
        {
            return Convert.ToString((T) value.ThrowIfNull(nameof(value)), CultureInfo.InvariantCulture);
        }

        public override object Deserialize(string valueAsString, string typeKey)
        {
            return (T) Convert.ChangeType(valueAsString.ThrowIfNull(nameof(valueAsString)), typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

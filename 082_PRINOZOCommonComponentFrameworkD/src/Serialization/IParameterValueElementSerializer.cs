using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// A serializer of single values that may also be the elements of a list value.
    /// </summary>
    public interface IParameterValueElementSerializer : IParameterValueSerializer
    {
        /// <summary>Turns the deserialized elements, <paramref name="count"/> of them, into a typed list value.</summary>
        object ConvertEnumerable(IEnumerable<object> elements, int count);
    }
}

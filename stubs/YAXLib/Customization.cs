// Stand-in for the outside YAXLib XML serialization library (not served as a package here):
// the custom-serializer hook that the repository's serializers implement.
using System;
using System.Xml.Linq;

namespace YAXLib.Customization
{
    /// <summary>What a custom serializer is told about the member it writes or reads.</summary>
    public interface ISerializationContext
    {
        /// <summary>The member's declared type, or the type itself for a type-level serializer.</summary>
        Type TypeContext { get; }

        /// <summary>The member being written or read; null for a type-level serializer.</summary>
        System.Reflection.MemberInfo MemberInfo { get; }
    }

    /// <summary>Writes and reads values of <typeparamref name="T"/> in place of the serializer.</summary>
    public interface ICustomSerializer<T>
    {
        void SerializeToAttribute(T objectToSerialize, XAttribute attrToFill, ISerializationContext serializationContext);

        void SerializeToElement(T objectToSerialize, XElement elemToFill, ISerializationContext serializationContext);

        string SerializeToValue(T objectToSerialize, ISerializationContext serializationContext);

        T DeserializeFromAttribute(XAttribute attribute, ISerializationContext serializationContext);

        T DeserializeFromElement(XElement element, ISerializationContext serializationContext);

        T DeserializeFromValue(string value, ISerializationContext serializationContext);
    }
}

// Stand-in for the outside YAXLib XML serialization library (not served as a package here):
// the attributes that the repository's files place, written from those callers.
using System;
using YAXLib.Enums;

namespace YAXLib.Attributes
{
    /// <summary>Base of the stand-in's attributes.</summary>
    public abstract class YAXBaseAttribute : Attribute
    {
    }

    /// <summary>Chooses which members of a type are serialized, and how.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class YAXSerializableTypeAttribute : YAXBaseAttribute
    {
        public YAXSerializationFields FieldsToSerialize { get; set; } = YAXSerializationFields.PublicPropertiesOnly;

        public YAXSerializationOptions Options { get; set; } = YAXSerializationOptions.SerializeNullObjects;
    }

    /// <summary>Marks a field or property for serialization.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXSerializableFieldAttribute : YAXBaseAttribute
    {
    }

    /// <summary>Keeps a field or property out of serialization.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXDontSerializeAttribute : YAXBaseAttribute
    {
    }

    /// <summary>Leaves a member out when its value is null.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXDontSerializeIfNullAttribute : YAXBaseAttribute
    {
    }

    /// <summary>Writes a member as an attribute of its class's element.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXAttributeForClassAttribute : YAXBaseAttribute
    {
    }

    /// <summary>Gives the XML name of a type or member.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXSerializeAsAttribute : YAXBaseAttribute
    {
        public YAXSerializeAsAttribute(string serializeAs)
        {
            SerializeAs = serializeAs;
        }

        public string SerializeAs { get; }
    }

    /// <summary>What reading does when the member is missing; DefaultValue is then assigned when Ignore.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXErrorIfMissedAttribute : YAXBaseAttribute
    {
        private object _defaultValue;

        public YAXErrorIfMissedAttribute(YAXExceptionTypes treatAs)
        {
            TreatAs = treatAs;
        }

        public YAXExceptionTypes TreatAs { get; }

        public object DefaultValue
        {
            get => _defaultValue;
            set { _defaultValue = value; HasDefaultValue = true; }
        }

        public bool HasDefaultValue { get; private set; }
    }

    /// <summary>Treats a type that is a collection as an ordinary object.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXNotCollectionAttribute : YAXBaseAttribute
    {
    }

    /// <summary>Lets an <see cref="Customization.ICustomSerializer{T}"/> write and read a type or member.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXCustomSerializerAttribute : YAXBaseAttribute
    {
        public YAXCustomSerializerAttribute(Type customSerializerType)
        {
            CustomSerializerType = customSerializerType;
        }

        public Type CustomSerializerType { get; }
    }

    /// <summary>Lays out a collection member.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXCollectionAttribute : YAXBaseAttribute
    {
        public YAXCollectionAttribute(YAXCollectionSerializationTypes serializationType)
        {
            SerializationType = serializationType;
        }

        public YAXCollectionSerializationTypes SerializationType { get; }

        public string EachElementName { get; set; }

        public string SeparateBy { get; set; } = " ";
    }

    /// <summary>Lays out a dictionary member.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXDictionaryAttribute : YAXBaseAttribute
    {
        public string EachPairName { get; set; }

        public string KeyName { get; set; }

        public string ValueName { get; set; }

        public YAXNodeTypes SerializeKeyAs { get; set; } = YAXNodeTypes.Element;

        public YAXNodeTypes SerializeValueAs { get; set; } = YAXNodeTypes.Element;
    }

    /// <summary>Writes a comment before the member's element.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class YAXCommentAttribute : YAXBaseAttribute
    {
        public YAXCommentAttribute(string comment)
        {
            Comment = comment;
        }

        public string Comment { get; }
    }

    /// <summary>Puts a type's element in an XML namespace (the empty string for none).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class YAXNamespaceAttribute : YAXBaseAttribute
    {
        public YAXNamespaceAttribute(string defaultNamespace)
        {
            Namespace = defaultNamespace;
        }

        public string Namespace { get; }
    }
}

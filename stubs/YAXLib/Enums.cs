// Stand-in for the outside YAXLib XML serialization library (not served as a package here):
// the enumerations that the repository's files name, written from those callers.
namespace YAXLib.Enums
{
    /// <summary>Which members of a type are serialized besides those marked for serialization.</summary>
    public enum YAXSerializationFields
    {
        AttributedFieldsOnly,
        PublicPropertiesOnly,
        PublicProperties,
        PropertiesOnly,
        AllFields
    }

    /// <summary>Options of a type's serialization.</summary>
    [System.Flags]
    public enum YAXSerializationOptions
    {
        SerializeNullObjects = 0,
        DontSerializeNullObjects = 1,
        ThrowUponSerializingCyclingReferences = 2,
        SerializeAsAttributes = 4
    }

    /// <summary>What happens when a member's element or attribute is missing on reading.</summary>
    public enum YAXExceptionTypes
    {
        Ignore,
        Warning,
        Error
    }

    /// <summary>How a collection member is laid out.</summary>
    public enum YAXCollectionSerializationTypes
    {
        Recursive,
        RecursiveWithNoContainingElement,
        Serially
    }

    /// <summary>Where a dictionary key or value is written.</summary>
    public enum YAXNodeTypes
    {
        Attribute,
        Element,
        Content
    }
}

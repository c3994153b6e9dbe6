// Stand-in for the outside YAXLib XML serialization library (not served as a package here):
// the exceptions that the stand-in serializer throws and the repository's files throw.
using System;

namespace YAXLib.Exceptions
{
    /// <summary>Base of the serializer's errors.</summary>
    public class YAXException : Exception
    {
        public YAXException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>A member's element was missing on reading.</summary>
    public class YAXElementMissingException : YAXException
    {
        public YAXElementMissingException(string elementName)
            : base($"No XML element is found for '{elementName}'.")
        {
            ElementName = elementName;
        }

        public string ElementName { get; }
    }

    /// <summary>A member's attribute was missing on reading.</summary>
    public class YAXAttributeMissingException : YAXException
    {
        public YAXAttributeMissingException(string attributeName)
            : base($"No XML attribute is found for '{attributeName}'.")
        {
            AttributeName = attributeName;
        }

        public string AttributeName { get; }
    }

    /// <summary>A value in the XML could not be turned into the member's type.</summary>
    public class YAXBadlyFormedInput : YAXException
    {
        public YAXBadlyFormedInput(string name, string badInput, Exception innerException = null)
            : base($"The value '{badInput}' of '{name}' could not be read.", innerException)
        {
        }
    }

    /// <summary>An object refers back to itself while a type asks for that to be refused.</summary>
    public class YAXCannotSerializeSelfReferentialTypes : YAXException
    {
        public YAXCannotSerializeSelfReferentialTypes(Type type)
            : base($"An object of type '{type}' refers to itself and cannot be serialized.")
        {
        }
    }
}

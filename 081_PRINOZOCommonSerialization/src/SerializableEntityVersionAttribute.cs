using System;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// Marks a serializable entity with a version number.
    /// </summary>
    /// <remarks>
    /// The version number should be in the form
    /// <code>
    ///     [SerializableEntityVersion(1)]
    /// </code>
    /// but will be replaced in serializations with <c>1.0</c>.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class SerializableEntityVersionAttribute : Attribute
    {
        /// <summary>
        /// The version number set by the attribute.
        /// </summary>
        public readonly int Version;

        /// <summary>
        /// Initializes a new <see cref="SerializableEntityVersionAttribute"/> with the given version number. 
        /// </summary>
        /// <param name="version">The version identification number.</param>
        public SerializableEntityVersionAttribute(int version)
        {
            // The integer is the major version; serializers write it with a ".0" minor part, so 3
            // becomes "3.0".
            Version = version;
        }
    }
}

using System;
using System.IO;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// A serializer that can tell the entity version a serialization was written with.
    /// </summary>
    /// <typeparam name="T">The type to serialize and deserialize.</typeparam>
    public interface IVersionReportingSerializer<T> : ISerializer<T>
    {
        /// <summary>
        /// Returns the version of the entity held in <paramref name="serialization"/>.
        /// </summary>
        Version GetVersion(Stream serialization);
    }
}

using System.IO;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// Writes objects of <typeparamref name="T"/> to a stream and reads them back.
    /// </summary>
    /// <typeparam name="T">The type to serialize and deserialize.</typeparam>
    public interface ISerializer<T>
    {
        /// <summary>
        /// Writes <paramref name="instanceToSerialize"/> to <paramref name="target"/>, which stays open.
        /// </summary>
        void Serialize(T instanceToSerialize, Stream target);

        /// <summary>
        /// Reads an object from <paramref name="source"/>.
        /// </summary>
        T Deserialize(Stream source);
    }
}

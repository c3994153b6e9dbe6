using System.IO;
using PRINOZO.Common.Serialization;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// An object that writes its state to a stream and reads it back through a serialization strategy.
    /// </summary>
    public interface ISerializable
    {
        void Serialize(Stream target, ISerializationStrategy serializationStrategy);

        void Deserialize(Stream source, ISerializationStrategy serializationStrategy);
    }
}

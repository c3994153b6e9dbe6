using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A component that enables cloning of complex objects.
    /// </summary>
    public class CloneService : ICloneService
    {
        private static CloneService _common;

        /// <summary>
        /// The currently active singleton instance.
        /// </summary>
        public static ICloneService Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Derives a clone that does not share any members with the original instance.
        /// </summary>
        /// <typeparam name="T">The type of instance to clone.</typeparam>
        /// <param name="input">The object to clone.</param>
        /// <returns>A full clone of the original instance.</returns>
        public T DeepClone<T>(T input)
        {
            // Primitive values are copied on assignment, so they skip the serialization round
            // trip. Strings and other immutable types are not primitive and still go through JSON.
            if (typeof(T).IsPrimitive)
            {
                return input;
            }

            // Members that do not survive a JSON round trip are lost or changed in the clone, and
            // reference cycles cannot be handled this way.
            JsonSerializer<T> serializer = new JsonSerializer<T>(false, false, true);

            using (MemoryStream serializationStream = new MemoryStream())
            {
                serializer.Serialize(input, serializationStream);
                // The stream is rewound because Serialize leaves it positioned at the end.
                return serializer.Deserialize(serializationStream.ResetPosition());
            }
        }
    }
}

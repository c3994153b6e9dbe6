using System.IO;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    ///  Extension methods to facilitate string serialization/deserialization for undo serializer
    /// </summary>
    public static class UndoSerializerExtensions
    {
        /// <summary>
        ///  Serializes a virtual hearing aid to its byte representation.
        /// </summary>
        /// <param name="undoSerializer">A <see cref="IUndoSerializer"/> to use for serialization.</param>
        /// <param name="virtualHearingAidToSerialize"><see cref="IVirtualHearingAid" /> to serialize.</param>
        /// <returns>The UTF8 byte representation of the serialized virtual hearing aid object.</returns>
        public static byte[] SerializeToBytes(this IUndoSerializer undoSerializer,
            IVirtualHearingAid virtualHearingAidToSerialize)
        {
            // ToArray copies every written byte no matter where the position is, so no rewind is
            // needed.
            using (var memoryStream = new MemoryStream())
            {
                undoSerializer.Serialize(virtualHearingAidToSerialize, memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        ///  Deserializes a given virtual hearing aid from its byte representation.
        /// </summary>
        /// <param name="undoSerializer">A <see cref="IUndoSerializer"/> to use for deserialization.</param>
        /// <param name="targetVirtualHearingAid">The <see cref="IVirtualHearingAid" /> to be undone in place.</param>
        /// <param name="serializedVirtualHearingAid">The byte representation of the hearing aid to deserialize.</param>
        public static void DeserializeFromBytes(this IUndoSerializer undoSerializer, IVirtualHearingAid targetVirtualHearingAid,
            byte[] serializedVirtualHearingAid)
        {
            // The stream wraps the given array directly.
            using (var memoryStream = new MemoryStream(serializedVirtualHearingAid))
            {
                // The target virtual hearing aid is changed in place instead of a new instance
                // being returned.
                undoSerializer.Deserialize(memoryStream, targetVirtualHearingAid);
            }
        }
    }
}

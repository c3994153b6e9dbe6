/*
 * Converts a RealTimeCaptureCollection to and from UTF-8 encoded XML bytes with XmlTextSerializer,
 * which gives the undo item a byte snapshot of the captured data.
 */
using System.IO;
using System.Text;
using ProFit.Framework.Components.Xml;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// The implementation of <see cref="IRealTimeUndoSerializer"/>.
    /// </summary>
    public class RealTimeUndoSerializer : IRealTimeUndoSerializer
    {
        /// <inheritdoc />
        public byte[] Serialize(RealTimeCaptureCollection realTimeCaptureCollection)
        {
            return XmlTextSerializer.Serialize(realTimeCaptureCollection, Encoding.UTF8);
        }

        /// <inheritdoc />
        public RealTimeCaptureCollection Deserialize(byte[] serializedRealTimeCaptureCollection)
        {
            using (var memStream = new MemoryStream(serializedRealTimeCaptureCollection))
            {
                // A new empty collection is passed in together with the stream, and the cast
                // throws if the result is not a RealTimeCaptureCollection.
                var deserialized = XmlTextSerializer.Deserialize(new RealTimeCaptureCollection(), memStream);
                return (RealTimeCaptureCollection)deserialized;
            }
        }
    }
}

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Notification Interface

    /// <summary>
    /// Ping notification sent over the RF link
    /// </summary>
    /// <remarks>This class is auto-generated, do not change it</remarks>
    internal class RfAncsPingV1Notification : IRfAncsPingV1Notification
    {
        #region Properties

        /// <summary>
        /// The length of bytes in the notification, used for forward-compatibility deserialization
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// The RF group; the raw encoding uses 7 for it, and ToBytes, FromBytes and CanDeserialize
        /// must all agree on that value.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

        public static byte SubcmdId { get; } = 4;

        #endregion

        #region Constructors

        /// <summary>
        /// FromBytes is called only for its checks and to find where the next message begins; a
        /// ping has no fields to keep.
        /// </summary>
        public RfAncsPingV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Throws if the group or event byte is wrong, before anything is stored.
            FromBytes(rawBytes, out remainingBytes);

            // If there are remaining bytes beyond the length parsed from this notification,
            // then store these raw bytes
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
        }

        #endregion

        #region Private member vairables

        /// <summary>
        /// This notification's three header bytes plus any declared arguments, or the whole input
        /// if nothing followed.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        #endregion

        #region Methods

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Serializes this notification to its byte representation
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // A ping is only a header: group 7, event 4, length 0, three bytes in all.
            var bytes = new List<byte>();

            bytes.AddRange(7.ToBigEndianBytes(1));
            bytes.Add(4);

            // Zero argument bytes, so a reader takes the next message from the fourth byte onward.
            var length = (byte)(0);
            bytes.Add(length);

            return bytes;
        }

        /// <summary>
        /// Deserializes this notification from its byte representation
        /// </summary>
        public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId should match, otherwise use a different factory method to create the type
            if (bytes[0] != 7)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value", null);

            // subcmdId should match, otherwise use a different factory method to create the type
            if (bytes[1] != SubcmdId)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value", null);

            // Any declared length is honoured, so bytes a newer sender adds are skipped rather
            // than read as the next message.
            var length = bytes[2];

            // This is the read pointer used while decoding the command
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <summary>
        /// Returns a value indicating whether this notification can be converted to the concrete notification type
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF)
                return false;

            if (notification.EventId != SubcmdId)
                return false;

            // Only the length byte is required, since a ping carries no other arguments.
            if (notification.ArgumentBytes.Count < 1)
                return false;

            return true;
        }

        /// <summary>
        /// Returns a value indicating whether this notification can be converted to the concrete notification type
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Three bytes are the whole header; fewer cannot hold the length byte that FromBytes
            // reads.
            if (bytes.Count < 3)
                return false;

            // cmdId should match, otherwise use a different factory method to create the type
            if (bytes[0] != 7)
                return false;

            // subcmdId should match, otherwise use a different factory method to create the type
            if (bytes[1] != SubcmdId)
                return false;

            return true;
        }

        /// <summary>
        /// For logs only; SubcmdId is static and always prints 4.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("RfAncsPingV1Notification(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {this.Length}");
            builder.Append(")");
            return builder.ToString();
        }

        #endregion
    }

    #endregion
}

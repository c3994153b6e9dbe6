using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// This Notification represents a UI Streaming Control State Changed V1a Notification.
    /// </summary>
    internal class UiStreamingControlStateChangedV1aNotification : IUiStreamingControlStateChangedV1aNotification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of <see cref="UiStreamingControlStateChangedV1aNotification"/>.
        /// </summary>
        /// <param name="rawBytes">The serialized bytes representing a UiStreamingControlStateChangedV1aNotification.</param>
        /// <param name="remainingBytes">The bytes remaining after deserializing the input bytes.</param>
        public UiStreamingControlStateChangedV1aNotification(IReadOnlyList<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            var (length, txPresent, silentStreamActive, leaLowBandwidthMode, sourceType, streamType) = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this packet, only the first length + 3 bytes are copied and kept,
            // so GetBytes returns this packet alone; otherwise the caller's list is kept as given.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Length = length;
            TxPresent = txPresent;
            SilentStreamActive = silentStreamActive;
            LeaLowBandwidthMode = leaLowBandwidthMode;
            SourceType = sourceType;
            StreamType = streamType;
        }

        /// <summary>
        /// The Length field.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// The TX Present field.
        /// </summary>
        public bool TxPresent { get; }

        /// <summary>
        /// The Silent Stream Active field.
        /// </summary>
        public bool SilentStreamActive { get; }

        /// <summary>
        /// The Lea Low Bandwidth Mode field.
        /// </summary>
        public bool LeaLowBandwidthMode { get; }

        /// <summary>
        /// The Source Type field.
        /// </summary>
        public AccessoryStreamingSourceTypes SourceType { get; }

        /// <summary>
        /// The Stream Type field.
        /// </summary>
        public StreamTypesV2 StreamType { get; }

        /// <summary>
        /// The identifier for the event group which this event notification is a member of.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        /// <summary>
        /// The subcmdId value for this notification type.
        /// </summary>
        public static byte SubcmdId { get; } = 0x09;

        /// <summary>
        /// The objectId value for this notification type.
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingControl;

        /// <summary>
        /// Retrieve the serialized bytes for this packet.
        /// </summary>
        /// <returns>The serialized bytes for this packet.</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Serializes the notification properties into a sequence of bytes.
        /// </summary>
        /// <param name="txPresent">The TxPresent value.</param>
        /// <param name="silentStreamActive">The SilentStreamActive value.</param>
        /// <param name="leaLowBandwidthMode">The LeaLowBandwidthMode value.</param>
        /// <param name="sourceType">The SourceType value.</param>
        /// <param name="streamType">The StreamType value.</param>
        /// <returns>The serialized bytes representing the notification.</returns>
        public static IReadOnlyList<byte> ToBytes(bool txPresent, bool silentStreamActive, bool leaLowBandwidthMode, AccessoryStreamingSourceTypes sourceType, StreamTypesV2 streamType)
        {
            var bytes = new List<byte>();
            bytes.AddRange(((int) CmdId).ToBigEndianBytes(1));
            bytes.Add(SubcmdId);

            // add length
            var numBytesToFollow = (byte) 5;
            bytes.Add(numBytesToFollow);

            // The object id is written as two big-endian bytes at offsets 3 and 4, matching the
            // GetUInt16 read in FromBytes.
            bytes.AddRange(((int) ObjectId).ToBigEndianBytes(2));

            // the selection control bits bitmask
            byte selectionControlBits = 0x00;
            // Bit 0x01 is never set or read in this layout; the flags start at 0x02.
            if (txPresent)
            {
                selectionControlBits |= 0x02;
            }
            if (silentStreamActive)
            {
                selectionControlBits |= 0x04;
            }

            if (leaLowBandwidthMode)
            {
                selectionControlBits |= 0x08;
            }

            bytes.Add(selectionControlBits);

            bytes.AddRange(((int) sourceType).ToBigEndianBytes(1));
            bytes.AddRange(((int) streamType).ToBigEndianBytes(1));

            return bytes;
        }

        /// <summary>
        /// Deserializes a UiStreamingControlStateChangedV1aNotification from a byte array.
        /// </summary>
        /// <param name="bytes">The bytes to deserialize.</param>
        /// <param name="remainingBytes">The remaining bytes after deserialization.</param>
        /// <exception cref="PiccoloProtocolCommandException">If the input bytes cannot be deserialized.</exception>
        public static (byte length, bool txPresent, bool silentStreamActive,
            bool leaLowBandwidthMode, AccessoryStreamingSourceTypes sourceType,
            StreamTypesV2 streamType) FromBytes(
            IReadOnlyList<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // The input is indexed before any length check, so a list shorter than six bytes
            // throws an index exception rather than PiccoloProtocolCommandException.
            if (bytes[0] != (int) CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            // The length byte counts the bytes after itself: object id (2), control bits, source
            // type and stream type, which is 5 in ToBytes.
            var length = bytes[2];

            // see if the object id portion is valid
            var objectId = (UiControlObjectIds) bytes.GetUInt16(3, isBigEndian: true);
            if (objectId != ObjectId)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }

            var selectionControlBits = bytes[5];

            // These Count checks are always true here, because bytes[5] has already been read
            // above and would have thrown on a shorter list.
            var txPresent = bytes.Count >= 6 && (selectionControlBits & 0x02) != 0;
            var silentStreamActive = bytes.Count >= 6 && (selectionControlBits & 0x04) != 0;
            var leaLowBandwidthMode = bytes.Count >= 6 && (selectionControlBits & 0x08) != 0;

            // A missing source or stream byte reads as 0 instead of throwing; a packet cut short
            // after the control bits still decodes.
            var sourceType = (AccessoryStreamingSourceTypes) (bytes.Count >= 7 ? bytes[6] : 0);
            var streamType = (StreamTypesV2) (bytes.Count >= 8 ? bytes[7] : 0);

            // The packet spans the three header bytes plus length, so with length 5 it ends at
            // index 8 and anything from index 8 on is handed back as remainingBytes.
            remainingBytes = (bytes.Count > (length + 3))
                ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                : EmptyByteArray;

            return (length,
                txPresent,
                silentStreamActive,
                leaLowBandwidthMode,
                sourceType,
                streamType
                );
        }

        /// <summary>
        /// Returns a value indicating whether an event notification can be deserialized.
        /// </summary>
        /// <param name="notification">The notification to test.</param>
        /// <returns>A value indicating whether the notification can be deserialized.</returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // The event path is checked against PiccoloEventGroupId.UserInterface, while the byte
            // path compares against CmdId.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
                return false;

            if (notification.EventId != SubcmdId)
                return false;

            // ArgumentBytes starts one byte later than the raw packet, after the length byte, so
            // the object id sits at offset 1 here instead of 3.
            if (notification.ArgumentBytes.Count < 6)
                return false;

            if ((int) notification.ArgumentBytes.GetUInt16(1, isBigEndian: true) !=
                (int) ObjectId)
            {
                return false;
            }

            if (notification.ArgumentBytes.Count < 6)
                return false;

            return true;
        }

        /// <summary>
        /// Returns a value indicating whether a UiStreamingControlStateChangedV1aNotification
        /// can be deserialized from the input bytes.
        /// </summary>
        /// <param name="bytes">The bytes to test.</param>
        /// <returns>A value indicating whether a UiStreamingControlStateChangedV1aNotification
        /// can be deserialized from the input bytes.</returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // check minimum length
            if (bytes.Count < 8)
                return false;

            if (bytes[0] != (int) CmdId)
                return false;
            if (bytes[1] != SubcmdId)
                return false;
            if ((int)bytes.GetUInt16(3, isBigEndian: true) !=
                (int) ObjectId)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(UiStreamingControlStateChangedV1aNotification)}(");
            sb.Append($"{nameof(SubcmdId)}: {SubcmdId}");
            sb.Append($", {nameof(Length)}: {Length}");
            sb.Append($", {nameof(ObjectId)}: {ObjectId}");
            sb.Append($", {nameof(TxPresent)}: {TxPresent}");
            sb.Append($", {nameof(SilentStreamActive)}: {SilentStreamActive}");
            sb.Append($", {nameof(LeaLowBandwidthMode)}: {LeaLowBandwidthMode}");
            sb.Append($", {nameof(SourceType)}: {SourceType}");
            sb.Append($", {nameof(StreamType)}: {StreamType}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}

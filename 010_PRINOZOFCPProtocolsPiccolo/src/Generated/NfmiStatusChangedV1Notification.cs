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
    /// Notification sent when the status of the near-field link changes
    /// </summary>
    /// <remarks>This class is auto-generated, do not change it</remarks>
    internal class NfmiStatusChangedV1Notification : INfmiStatusChangedV1Notification
    {
        #region Properties

        /// <summary>
        /// The length of bytes in the notification, used for forward-compatibility deserialization
        /// </summary>
        public byte Length { get; }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.NFMI;

        public static byte SubcmdId { get; } = 1;

        public bool Ready { get; }

        public bool PacketDetectMode { get; }

        public bool InNetwork { get; }

        public bool StreamTestMode { get; }

        public bool BootloaderMode { get; }

        public bool HeldInReset { get; }

        #endregion

        #region Constructors

        public NfmiStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Parsing happens first so that the header check throws before any state is stored.
            var fromBytesResult = FromBytes(rawBytes, out remainingBytes);

            // If there are remaining bytes beyond the length parsed from this notification,
            // then store these raw bytes
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

            // The flags come only from the status byte; with no status byte present they are all
            // false.
            Ready = fromBytesResult.ready;
            PacketDetectMode = fromBytesResult.packetDetectMode;
            InNetwork = fromBytesResult.inNetwork;
            StreamTestMode = fromBytesResult.streamTestMode;
            BootloaderMode = fromBytesResult.bootloaderMode;
            HeldInReset = fromBytesResult.heldInReset;
        }

        #endregion

        #region Private member vairables

        /// <summary>
        /// Holds only this notification's own bytes, or the whole input when nothing followed it,
        /// so GetBytes can return the original encoding.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        #endregion

        #region Methods

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Serializes this notification to its byte representation
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool packetDetectMode, bool inNetwork, bool streamTestMode, bool bootloaderMode, bool heldInReset)
        {
            // Layout is group byte, event byte, length byte, then one status byte, four bytes in
            // all.
            var bytes = new List<byte>();

            // The group 8 is written as a single big-endian byte, and this must equal the value
            // FromBytes and CanDeserialize check.
            bytes.AddRange(8.ToBigEndianBytes(1));
            bytes.Add(1);

            // One argument byte follows the header; the reader uses this to find where a following
            // notification starts.
            var length = (byte)(1);
            bytes.Add(length);

            // Each flag owns one bit, lowest bit first. For example, ready plus inNetwork gives
            // 0x01 | 0x04 = 0x05; bits 0x40 and 0x80 are never set.
            var status = (byte)(
                (ready ? 0x1 : 0x0) |
                (packetDetectMode ? 0x2 : 0x0) |
                (inNetwork ? 0x4 : 0x0) |
                (streamTestMode ? 0x8 : 0x0) |
                (bootloaderMode ? 0x10 : 0x0) |
                (heldInReset ? 0x20 : 0x0));
            bytes.Add(status);

            return bytes;
        }

        /// <summary>
        /// Deserializes this notification from its byte representation
        /// </summary>
        public static (byte length, bool ready, bool packetDetectMode, bool inNetwork, bool streamTestMode, bool bootloaderMode, bool heldInReset) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId should match, otherwise use a different factory method to create the type
            if (bytes[0] != 8)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value", null);

            // subcmdId should match, otherwise use a different factory method to create the type
            if (bytes[1] != SubcmdId)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value", null);

            // This is the declared argument length from the message, not the status, so newer
            // senders may declare more bytes than this version reads.
            var length = bytes[2];
            // A message cut off after the header yields false for every flag instead of an index
            // error.
            var ready = bytes.Count >= 4 && (bytes[3] & 0x1) != 0;
            var packetDetectMode = bytes.Count >= 4 && (bytes[3] & 0x2) != 0;
            var inNetwork = bytes.Count >= 4 && (bytes[3] & 0x4) != 0;
            var streamTestMode = bytes.Count >= 4 && (bytes[3] & 0x8) != 0;
            var bootloaderMode = bytes.Count >= 4 && (bytes[3] & 0x10) != 0;
            var heldInReset = bytes.Count >= 4 && (bytes[3] & 0x20) != 0;

            // This is the read pointer used while decoding the command
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, ready, packetDetectMode, inNetwork, streamTestMode, bootloaderMode, heldInReset);
        }

        /// <summary>
        /// Returns a value indicating whether this notification can be converted to the concrete notification type
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // The event-notification form carries group and event separately, so only the argument
            // count is checked here: the length and status bytes.
            if (notification.GroupId != PiccoloEventGroupId.NFMI)
                return false;

            if (notification.EventId != SubcmdId)
                return false;

            if (notification.ArgumentBytes.Count < 2)
                return false;

            return true;
        }

        /// <summary>
        /// Returns a value indicating whether this notification can be converted to the concrete notification type
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // The raw form needs all four bytes, header plus status, before it is accepted.
            if (bytes.Count < 4)
                return false;

            // cmdId should match, otherwise use a different factory method to create the type
            if (bytes[0] != 8)
                return false;

            // subcmdId should match, otherwise use a different factory method to create the type
            if (bytes[1] != SubcmdId)
                return false;

            return true;
        }

        /// <summary>
        /// Lists the parsed values for logs; SubcmdId is static and always prints 1.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("NfmiStatusChangedV1Notification(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {this.Length}");
            builder.Append($", Ready: {this.Ready}");
            builder.Append($", PacketDetectMode: {this.PacketDetectMode}");
            builder.Append($", InNetwork: {this.InNetwork}");
            builder.Append($", StreamTestMode: {this.StreamTestMode}");
            builder.Append($", BootloaderMode: {this.BootloaderMode}");
            builder.Append($", HeldInReset: {this.HeldInReset}");
            builder.Append(")");
            return builder.ToString();
        }

        #endregion
    }

    #endregion
}

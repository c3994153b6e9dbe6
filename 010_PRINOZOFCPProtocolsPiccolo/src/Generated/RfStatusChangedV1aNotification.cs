/*
 * Represents, serializes and recognizes the RF status-changed event, whose content is a single
 * byte of five flag bits. The constructor parses raw bytes through FromBytes, copies the flags
 * into properties and keeps the bytes of this message for GetBytes. ToBytes writes the layout
 * FromBytes reads: 0x07, the event id, a size byte and the flag byte. Two CanDeserialize overloads
 * let a caller test either an already-split event notification or a raw byte list before
 * constructing.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfStatusChangedV1aNotification
        : IRfStatusChangedV1aNotification
    {
        /// <summary>
        /// FromBytes and the raw-byte CanDeserialize compare the first byte with the literal 0x07,
        /// not with this property.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

        public static byte SubcmdId { get; } = 0x01;

        /// <summary>
        /// Holds only this message's bytes, without any trailing bytes that belonged to a following
        /// message.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        public RfStatusChangedV1aNotification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Parsing runs first, so a wrong header throws before any property is set.
            var (payloadSize, ready, activeImageType, highSpeedMode, bondableMode, bleE2eConnected) = FromBytes(rawBytes, out remainingBytes);
            // When bytes remain, the offset of the remainder is taken as this message's length and
            // only that prefix is copied; otherwise the input list is kept as passed in.
            _rawBytes = (remainingBytes.Count > (0)) ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            Ready = ready;
            ActiveImageType = activeImageType;
            HighSpeedMode = highSpeedMode;
            BondableMode = bondableMode;
            BleE2eConnected = bleE2eConnected;
        }

        public byte Length { get; }

        public bool Ready { get; }

        public bool ActiveImageType { get; }

        public bool HighSpeedMode { get; }

        public bool BondableMode { get; }

        public bool BleE2eConnected { get; }

        /// <summary>
        /// Returns the bytes kept by the constructor, so the output reflects the input rather than
        /// a re-serialization of the flags.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(bool ready, bool activeImageType, bool highSpeedMode, bool bondableMode, bool bleE2eConnected)
        {
            var bytes = new List<byte>();

            // Written as the first byte, the value FromBytes and CanDeserialize expect at index 0.
            const int payloadSize = 0x07;
            bytes.AddRange(payloadSize.ToBigEndianBytes(1));
            // The second byte equals SubcmdId.
            bytes.Add(0x01);

            // The third byte, which FromBytes reads back as the payload size; with 1, the frame
            // ends right after the flag byte.
            const byte rfRspi = 0x01;
            bytes.Add(rfRspi);

            // Bit 0 ready, bit 1 active image type, bit 2 high-speed mode, bit 3 bondable mode,
            // bit 4 BLE connection; for example, ready plus high-speed gives 0x05, with higher
            // bits left clear.
            byte ress = 0x00;

            if (ready)
            {
                ress |= (byte)(0x01);
            }

            if (activeImageType)
            {
                ress |= (byte)(0x02);
            }

            if (highSpeedMode)
            {
                ress |= (byte)(0x04);
            }

            if (bondableMode)
            {
                ress |= (byte)(0x08);
            }

            if (bleE2eConnected)
            {
                ress |= (byte)(0x10);
            }

            bytes.Add(ress);
            return bytes;
        }

        public static (byte payloadSize, bool ready, bool activeImageType, bool highSpeedMode, bool bondableMode, bool bleE2eConnected) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The header bytes are indexed directly, so at least three are required; the flag byte
            // is optional.
            if (bytes[0] != 0x07)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var payloadSize = bytes[2];
            // A three-byte input leaves every flag false rather than failing.
            var ready = bytes.Count >= 4 && (bytes[3] & 0x01) != 0;
            var activeImageType = bytes.Count >= 4 && (bytes[3] & 0x02) != 0;
            var highSpeedMode = bytes.Count >= 4 && (bytes[3] & 0x04) != 0;
            var bondableMode = bytes.Count >= 4 && (bytes[3] & 0x08) != 0;
            var bleE2eConnected = bytes.Count >= 4 && (bytes[3] & 0x10) != 0;
            // The remainder starts after the three header bytes plus payloadSize; with size 1 that
            // is index 4, so a six-byte input yields its last two bytes.
            remainingBytes = ((bytes.Count > (payloadSize + 3))) ? bytes.SliceArray(payloadSize + 3, bytes.Count - (payloadSize + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (payloadSize, ready, activeImageType, highSpeedMode, bondableMode, bleE2eConnected);
        }

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // Event group ID and event ID are embedded in the event notification already, so we
            // only check to make sure they're correct before deserializing the message.
            if (notification.GroupId != PiccoloEventGroupId.RF)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }

            // After the ids match, the notification still needs at least two argument bytes to be
            // accepted.
            if (notification.ArgumentBytes.Count < (2))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Check if a message should be deserialized to this notification type by analyzing the first
        ///     four bytes in the message.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Four bytes cover the header and the flag byte, so a list that passes can be parsed
            // with every flag read.
            if (bytes.Count < 4)
            {
                return false;
            }

            if (bytes[0] != 0x07)
            {
                return false;
            }

            // The size byte and the flags are not inspected here; only the first two bytes decide.
            if (bytes[1] != SubcmdId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Text is built from the parsed properties plus SubcmdId, not from the stored bytes.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("RfStatusChangedV1aNotification(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", Ready: {Ready}");
            sb.Append($", ActiveImageType: {ActiveImageType}");
            sb.Append($", HighSpeedMode: {HighSpeedMode}");
            sb.Append($", BondableMode: {BondableMode}");
            sb.Append($", BleE2eConnected: {BleE2eConnected}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}

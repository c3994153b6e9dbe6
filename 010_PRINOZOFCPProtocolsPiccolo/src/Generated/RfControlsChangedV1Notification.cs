/*
 * Parses and builds a five-byte RF notification: byte 0 is 7, byte 1 is 2, byte 2 is a length, and
 * two flag bytes carry three booleans. The constructor runs FromBytes on the incoming bytes, keeps
 * the bytes belonging to this notification for GetBytes, and copies the decoded flags into
 * read-only properties. ToBytes writes the same layout that FromBytes reads. The two
 * CanDeserialize overloads let a caller test an event notification or a raw buffer before
 * constructing, because FromBytes throws on a wrong header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfControlsChangedV1Notification : IRfControlsChangedV1Notification
    {
        /// <summary>
        /// Bytes returned by GetBytes, cut so that anything FromBytes reported as trailing data is
        /// left out.
        /// </summary>
        private readonly IReadOnlyList<Byte> _rawBytes;

        public RfControlsChangedV1Notification(IReadOnlyList<Byte> rawBytes, out ArraySegment<Byte> remainingBytes)
        {
            var extracted = FromBytes(rawBytes, out remainingBytes);

            // When FromBytes split off trailing bytes, the first remainingBytes.Offset input bytes
            // are copied into a new array. With nothing left over, the caller's list is stored
            // without a copy.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<Byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

            InhibitWireless = extracted.inhibitWireless;
            InhibitScatternet = extracted.inhibitScatternet;
            ForceReset = extracted.forceReset;
        }

        public Byte Length { get; }

        public bool InhibitWireless { get; }

        public bool InhibitScatternet { get; }

        public bool ForceReset { get; }

        public IReadOnlyList<Byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<Byte> ToBytes(Boolean inhibitWireless, Boolean inhibitScatternet, Boolean forceReset)
        {
            var byteList = new List<Byte>();

            // The command byte 7 is written as one big-endian byte, followed by subcommand 2 and
            // the fixed length 2 for the two flag bytes.
            byteList.AddRange(7.ToBigEndianBytes(1));

            byteList.Add(2);

            var length = (Byte)2;

            byteList.Add(length);

            // In the first flag byte, bit 0 is inhibitWireless and bit 1 is inhibitScatternet, so
            // setting both gives 3.
            var byteValue = Byte.MinValue;

            if (inhibitWireless)
            {
                byteValue |= (Byte)1u;
            }

            if (inhibitScatternet)
            {
                byteValue |= (Byte)2u;
            }

            byteList.Add(byteValue);

            // The second flag byte holds only forceReset in bit 0. For example, inhibitWireless
            // and forceReset set produce 07 02 02 01 01.
            byteValue = Byte.MinValue;

            if (forceReset)
            {
                byteValue |= (Byte)1u;
            }

            byteList.Add(byteValue);

            return byteList;
        }

        public static (Byte length, Boolean inhibitWireless, Boolean inhibitScatternet, Boolean forceReset) FromBytes(IReadOnlyList<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // Bytes 0 to 2 are read without a count check, so the input needs at least three
            // bytes. CanDeserialize(bytes) asks for five.
            if (bytes[0] != 7)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var length = bytes[2];

            // When a short buffer lacks the byte for a flag, that flag decodes as false instead of
            // throwing.
            var inhibitWireless = bytes.Count >= 4 && (bytes[3] & (1 << 0)) != 0;
            var inhibitScatternet = bytes.Count >= 4 && (bytes[3] & (1 << 1)) != 0;

            var forceReset = bytes.Count >= 5 && (bytes[4] & (1 << 0)) != 0;

            // Anything past the three header bytes plus the declared length is handed back as
            // trailing data. With length 2 and seven input bytes, the two bytes starting at index
            // 5 are returned.
            remainingBytes = bytes.Count > length + 3
                ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, inhibitWireless, inhibitScatternet, forceReset);
        }

        public static Boolean CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }

            // Only the argument count is checked here, not the flag values, so three or more
            // argument bytes pass.
            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }

            return true;
        }

        public static Boolean CanDeserialize(IReadOnlyList<Byte> bytes)
        {
            // Five bytes is the full size ToBytes produces: three header bytes plus two flag
            // bytes.
            if (bytes.Count < 5)
            {
                return false;
            }

            if (bytes[0] != 7)
            {
                return false;
            }

            if (bytes[1] != SubcmdId)
            {
                return false;
            }

            return true;
        }

        public override String ToString()
        {
            var sb = new StringBuilder(nameof(RfControlsChangedV1Notification)).Append("(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", InhibitWireless: {InhibitWireless}");
            sb.Append($", InhibitScatternet: {InhibitScatternet}");
            sb.Append($", ForceReset: {ForceReset}");
            sb.Append(")");
            return sb.ToString();
        }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

        public static Byte SubcmdId { get; } = 2;
    }
}

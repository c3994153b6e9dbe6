/*
 * Decodes and encodes the same RF notification layout as the V1 variant: header bytes 7 and 2, a
 * length byte, then two flag bytes, with one extra flag in bit 2 of the first flag byte. The
 * constructor passes its input through FromBytes, keeps this notification's own bytes for GetBytes
 * and exposes the four decoded booleans. ToBytes mirrors FromBytes bit for bit. The CanDeserialize
 * overloads check group, subcommand and size, so callers can avoid the exceptions FromBytes throws
 * on a bad header. Because the header and subcommand equal those of the V1 class, both classes'
 * CanDeserialize accept the same buffers, and the V1 parser ignores bit 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfControlsChangedV1aNotification : IRfControlsChangedV1aNotification
    {
        private readonly IReadOnlyList<Byte> _rawBytes;

        public RfControlsChangedV1aNotification(IReadOnlyList<Byte> rawBytes, out ArraySegment<Byte> remainingBytes)
        {
            var extracted = FromBytes(rawBytes, out remainingBytes);

            // With trailing bytes present, the first remainingBytes.Offset input bytes are copied
            // into a new array. Otherwise the input list is stored uncopied.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<Byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

            InhibitWireless = extracted.inhibitWireless;
            InhibitScatternet = extracted.inhibitScatternet;
            InhibitLeAudioBroadcast = extracted.inhibitLeAudioBroadcast;
            ForceReset = extracted.forceReset;
        }

        public Byte Length { get; }

        public bool InhibitWireless { get; }

        public bool InhibitScatternet { get; }

        public bool InhibitLeAudioBroadcast { get; }

        public bool ForceReset { get; }

        public IReadOnlyList<Byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<Byte> ToBytes(Boolean inhibitWireless, Boolean inhibitScatternet, Boolean inhibitLeAudioBroadcast, Boolean forceReset)
        {
            var byteList = new List<Byte>();

            // The header is command byte 7 and subcommand 2, then length 2 for the two flag bytes
            // that follow.
            byteList.AddRange(7.ToBigEndianBytes(1));

            byteList.Add(2);

            var length = (Byte)2;

            byteList.Add(length);

            // Bit 0 is inhibitWireless, bit 1 inhibitScatternet and bit 2 inhibitLeAudioBroadcast,
            // so all three set gives 7.
            var byteValue = Byte.MinValue;

            if (inhibitWireless)
            {
                byteValue |= (Byte)1u;
            }

            if (inhibitScatternet)
            {
                byteValue |= (Byte)2u;
            }

            if (inhibitLeAudioBroadcast)
            {
                byteValue |= (Byte)4u;
            }

            byteList.Add(byteValue);

            // Reset before the second flag byte, which carries only forceReset in bit 0. For
            // example, forceReset alone encodes as 07 02 02 00 01.
            byteValue = Byte.MinValue;

            if (forceReset)
            {
                byteValue |= (Byte)1u;
            }

            byteList.Add(byteValue);

            return byteList;
        }

        public static (Byte length, Boolean inhibitWireless, Boolean inhibitScatternet, Boolean inhibitLeAudioBroadcast, Boolean forceReset) FromBytes(IReadOnlyList<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // Indexes 0 to 2 are read unchecked, so at least three bytes must be present before
            // calling.
            if (bytes[0] != 7)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var length = bytes[2];

            // A buffer shorter than four or five bytes leaves the matching flags false rather than
            // failing.
            var inhibitWireless = bytes.Count >= 4 && (bytes[3] & (1 << 0)) != 0;
            var inhibitScatternet = bytes.Count >= 4 && (bytes[3] & (1 << 1)) != 0;
            var inhibitLeAudioBroadcast = bytes.Count >= 4 && (bytes[3] & (1 << 2)) != 0;

            var forceReset = bytes.Count >= 5 && (bytes[4] & (1 << 0)) != 0;

            // Bytes beyond index length + 3 are returned as trailing data; for example, length 2
            // in a six-byte buffer leaves one byte at index 5. Otherwise an empty segment is
            // returned.
            remainingBytes = bytes.Count > length + 3
                ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, inhibitWireless, inhibitScatternet, inhibitLeAudioBroadcast, forceReset);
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

            // Requires at least three argument bytes; the flag contents are not inspected.
            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }

            return true;
        }

        public static Boolean CanDeserialize(IReadOnlyList<Byte> bytes)
        {
            // Five bytes covers the three header bytes and both flag bytes that ToBytes writes.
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
            var sb = new StringBuilder(nameof(RfControlsChangedV1aNotification)).Append("(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", InhibitWireless: {InhibitWireless}");
            sb.Append($", InhibitScatternet: {InhibitScatternet}");
            sb.Append($", InhibitLeAudioBroadcast: {InhibitLeAudioBroadcast}");
            sb.Append($", ForceReset: {ForceReset}");
            sb.Append(")");
            return sb.ToString();
        }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

        public static Byte SubcmdId { get; } = 2;
    }
}

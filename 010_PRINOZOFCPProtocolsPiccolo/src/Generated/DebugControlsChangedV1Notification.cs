/*
 * Represents the debug-controls-changed event and converts it to and from its wire layout. That
 * layout is the event group byte, event id 2, a length byte, then one inhibit byte and one force
 * byte. The constructor parses raw bytes with FromBytes, keeps the bytes it consumed for GetBytes,
 * and exposes the decoded values. Two CanDeserialize pre-checks, one on an already split
 * notification and one on raw bytes, can be run before the constructor.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#pragma warning disable CS1591
#pragma warning disable CS1572
#pragma warning disable CS1573

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DebugControlsChangedV1Notification : IDebugControlsChangedV1Notification
    {
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Debug;
        public static byte SubcmdId { get; } = 2; // Debug Controls Changed V1

        public byte Length { get; }
        public byte Inhibit { get;}
        public byte Force { get;}

        private readonly IReadOnlyList<byte> _rawBytes;

        public DebugControlsChangedV1Notification(
                    IReadOnlyList<byte> rawBytes,
                    out ArraySegment<byte> remainingBytes )
        {
            var args = FromBytes(rawBytes, out remainingBytes);
            // When nothing follows the event, the whole input is kept. Otherwise only the first
            // remainingBytes.Offset bytes are copied, so GetBytes returns this event alone without
            // the trailing data.
            _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);
            Inhibit = args.Inhibit;
            Force = args.Force;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds( Inhibit, nameof(Inhibit), 0, byte.MaxValue );
            PiccoloProtocolExtensions.ThrowIfOutOfBounds( Force, nameof(Force), 0, byte.MaxValue );
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes( byte inhibit, byte force )
        {
            var bytes = new List<byte>();
            bytes.AddRange(((int)EnsEventGroupIds.Debug).ToBigEndianBytes(sizeof(byte))); // EnsEventGroupIds
            bytes.Add((byte)(byte)SubcmdId);
            // The length covers the two payload bytes. Example: inhibit 1 and force 0 give the
            // group byte, then 2, 2, 1, 0.
            var len = sizeof(byte) * 2;
            bytes.Add((byte)len);
            bytes.AddRange(inhibit.ToBigEndianBytes(sizeof(byte))); // byte
            bytes.AddRange(force.ToBigEndianBytes(sizeof(byte))); // byte
            return bytes;
        }

        public static ( byte Length, byte Inhibit, byte Force ) FromBytes( IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes )
        {
            if ( bytes[0] != (byte) EnsEventGroupIds.Debug )
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if ( bytes[1] != SubcmdId )
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var paramPlSizeLen = bytes[ 2 ];
            // Missing payload bytes decode as 0 rather than throwing, but the group, id and length
            // bytes must still be present.
            var inhibit = bytes.Count < 4 ? (byte)0 : bytes[ 3 ];
            var force = bytes.Count < 5 ? (byte)0 : bytes[ 4 ];
            // Remaining data begins after the three header bytes plus the declared length, so a
            // length larger than two also skips the extra payload bytes.
            remainingBytes = bytes.Count > paramPlSizeLen + 3 ? bytes.SliceArray( paramPlSizeLen + 3, bytes.Count - (paramPlSizeLen + 3) ) : PiccoloProtocolExtensions.EmptyByteArray;
            return ( paramPlSizeLen, inhibit, force );
        }

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if ( notification.GroupId != PiccoloEventGroupId.Debug ) return false;
            if ( notification.EventId != SubcmdId ) return false;
            // This check requires at least three argument bytes, one plus the two payload bytes.
            // The raw-byte overload instead requires five bytes, including the group and id.
            if ( notification.ArgumentBytes.Count < 1 + sizeof(byte) * 2 ) return false;
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if ( bytes.Count < 5) return false;
            if ( bytes[ 0 ] != (byte) EnsEventGroupIds.Debug ) return false;
            if ( bytes[ 1 ] != SubcmdId ) return false;
            return true;
        }

        public override String ToString()
        {
            var sb = new StringBuilder($"{nameof(DebugControlsChangedV1Notification)}(");
            sb.Append($"{nameof(SubcmdId)}: {SubcmdId}");
            sb.Append($", {nameof(Length)}: {Length}");
            sb.Append($", {nameof(Inhibit)}: {Inhibit}");
            sb.Append($", {nameof(Force)}: {Force}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}

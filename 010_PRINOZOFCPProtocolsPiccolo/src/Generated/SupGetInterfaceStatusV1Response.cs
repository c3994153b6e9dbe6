/*
 * Holds the decoded reply of the interface-status query. The reply is a length byte followed by up
 * to four payload bytes: a busy flag, an access point and device id packed into one byte, a
 * reference count and an active index. The constructor runs FromBytes, copies the fields into
 * read-only properties and keeps a segment of just this reply's bytes for GetBytes and ToString.
 * ToBytes writes the same layout with a length of 4.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;

    internal class SupGetInterfaceStatusV1Response : ISupGetInterfaceStatusV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public SupGetInterfaceStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // With trailing data, the stored segment runs from the reply's start up to where
            // remainingBytes begins and shares the same array. Otherwise the whole input segment
            // is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            this.Busy = tuple.Busy;
            this.AccessPoint = tuple.AccessPoint;
            this.DeviceId = tuple.DeviceId;
            this.RefCount = tuple.RefCount;
            this.ActiveIndex = tuple.ActiveIndex;
            RefCount.ThrowIfOutOfBounds(nameof(RefCount), 0x00, 0xFF);
            ActiveIndex.ThrowIfOutOfBounds(nameof(ActiveIndex), 0x00, 0xFF);
        }

        public byte Length { get; }

        public bool Busy { get; }

        public AccessPoints AccessPoint { get; }

        public ConnectedDeviceIds DeviceId { get; }

        public byte RefCount { get; }

        public byte ActiveIndex { get; }

        public static IReadOnlyList<byte> ToBytes(bool busy, AccessPoints accessPoint, ConnectedDeviceIds deviceId, byte refCount, byte activeIndex)
        {
            var bytes = new List<byte>();

            // length
            byte length = 4;
            bytes.Add(length);


            // busy
            byte busyBits = 0;
            if (busy)
            {
                busyBits |= 0b00000001;
            }

            bytes.Add(busyBits);


            // accessPoint & deviceId
            byte accessPointBytes = 0;
            // The access point fills bits 0-2 and the device id fills bits 3-7. Example: access
            // point 2 and device id 5 give 2 | (5 << 3) = 0x2A, and decoding 0x2A gives back 0x2A
            // & 7 = 2 and (0x2A & 0xF8) >> 3 = 5. An access point above 7 would overlap the device
            // id bits.
            accessPointBytes |= (byte)accessPoint;
            accessPointBytes |= (byte)((byte)deviceId << 3);
            bytes.Add(accessPointBytes);

            // refCount
            bytes.AddRange(refCount.ToBigEndianBytes(1));


            // activeIndex
            bytes.AddRange(activeIndex.ToBigEndianBytes(1));

            // pad with zero bytes if the data is shorter than the minimum
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        public static (byte Length, bool Busy, AccessPoints AccessPoint, ConnectedDeviceIds DeviceId, byte RefCount, byte ActiveIndex) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment fails before the length byte is read.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for SupGetInterfaceStatusV1");
            }

            // length
            var length
                = bytes.Array[bytes.Offset];
            // The declared length must fit in the segment, so a length of 4 needs at least five
            // bytes or ArgumentOutOfRangeException is thrown.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for SupGetInterfaceStatusV1");
            }
            // busy
            var busy
                = bytes.Count < 1 + 1
                ? false
                : ((bytes.Array[bytes.Offset + 1] & 0b00000001) >> 0) != 0;
            // accessPoint
            var accessPoint
                = (AccessPoints)(
                    bytes.Count < 1 + 2
                    ? (byte)0x00
                    : ((byte)(bytes.Array[bytes.Offset + 2] & 0b00000111)) >> 0
                );
            // deviceId
            var deviceId
                = (ConnectedDeviceIds)(
                    bytes.Count < 1 + 2
                    ? (byte)0x00
                    : ((byte)(bytes.Array[bytes.Offset + 2] & 0b11111000)) >> 3
                );
            // refCount
            var refCount
                = bytes.Count < 1 + 3
                ? (byte)0x00
                : bytes.Array[bytes.Offset + 3];
            // activeIndex
            var activeIndex
                = bytes.Count < 1 + 4
                ? (byte)0x00
                : bytes.Array[bytes.Offset + 4];

            // Fields past the segment's end default to false or zero. The skip is the length byte
            // plus the declared length, and at least one byte. For 04 01 2A 03 00 FF, Count 6
            // exceeds 5, so the trailing FF is returned as remainingBytes.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, busy, accessPoint, deviceId, refCount, activeIndex);
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(SupGetInterfaceStatusV1Response)}(");
            sb.Append($"{nameof(Length)}: {Length}");
            sb.Append($", {nameof(Busy)}: {Busy}");
            sb.Append($", {nameof(AccessPoint)}: {AccessPoint}");
            sb.Append($", {nameof(DeviceId)}: {DeviceId}");
            sb.Append($", {nameof(RefCount)}: {RefCount}");
            sb.Append($", {nameof(ActiveIndex)}: {ActiveIndex}");
            // Dumps the stored reply bytes as hex after the decoded fields, with the byte count in
            // brackets.
            sb.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }


        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}

/*
 * Decodes and encodes the status-changed event of the SmartReminders event group, whose only field
 * is a ready flag in bit 0 of the fourth byte. The constructor runs FromBytes, keeps only the
 * bytes before any trailing data as the raw bytes that GetBytes returns, and stores Ready. The two
 * CanDeserialize overloads let callers test either a parsed event notification or a raw buffer
 * before constructing the object. ToBytes produces the matching four-byte frame 11 01 01 followed
 * by the ready byte.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;

    internal class SrStatusChangedV1Notification : ISrStatusChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        public SrStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var ready = FromBytes(rawBytes, out remainingBytes);
            // When trailing bytes follow, copies the bytes before remainingBytes.Offset into a new
            // array so the stored raw bytes leave out the following data. Otherwise the input list
            // is kept as given.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            this.Ready = ready;
        }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.SmartReminders;

        public static byte SubcmdId { get; } = 0x01;


        public byte Length { get; }

        public bool Ready { get; }

        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(bool ready)
        {
            var bytes = new List<byte>();

            // cmdId
            bytes.AddRange(17.ToBigEndianBytes(1));


            // subcmdId
            bytes.Add(0x01);


            // lengthRemainingInBytes
            byte length = 1;
            // The length is fixed at 1 because the ready byte is the only payload.
            bytes.Add(length);


            // ready
            byte readyBits = 0;
            if (ready)
            {
                readyBits |= 0b00000001;
            }

            bytes.Add(readyBits);


            return bytes;
        }

        /// <summary>
        /// Reads the cmdId and subcmdId bytes without checking Count, so at least two bytes are
        /// required, and ready defaults to false when the fourth byte is missing. Example: 11 01 01
        /// 01 gives true, and since Count 4 is not greater than 1 + 3, remainingBytes is empty.
        /// </summary>
        public static bool FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId
            if (bytes[0] != 0x11)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            // subcmdId
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // length
            var length
                = bytes[2];
            // ready
            var ready
                = bytes.Count < 4
                ? false
                : ((bytes[3] & 0b00000001) >> 0) != 0;

            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

            return ready;
        }

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.SmartReminders)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }

            // Requires two argument bytes, whereas the raw-buffer overload below requires four
            // bytes including the header.
            var argb = notification.ArgumentBytes.Count;

            // ready
            if (argb < 2)
            {
                return false;
            }


            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Checks only the four-byte minimum and the two header bytes, and does not compare the
            // length byte with the buffer size.
            var nb = bytes.Count;

            // length (0x01 .. 0xFF)
            if (nb < 4)
            {
                return false;
            }

            // cmdId
            if (bytes[0] != 0x11)
            {
                return false;
            }

            // subcmdId
            if (bytes[1] != SubcmdId)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(SrStatusChangedV1Notification)}(");
            sb.Append($"{nameof(SubcmdId)}: {SubcmdId}");
            sb.Append($", {nameof(Length)}: {Length}");
            sb.Append($", {nameof(Ready)}: {Ready}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}

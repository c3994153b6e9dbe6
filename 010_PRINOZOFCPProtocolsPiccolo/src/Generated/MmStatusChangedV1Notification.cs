/*
 * Represents the multimodal status-changed event, which carries a single Ready flag laid out as
 * group id byte, event id 0x01, length byte, then a flags byte whose bit 0 is Ready. Callers can
 * test either an event notification or a raw byte list with the two CanDeserialize overloads
 * before constructing. The constructor runs FromBytes, which throws on a mismatched group or event
 * id, and keeps only this notification's bytes when more data follows. ToBytes produces the
 * matching four-byte form with length 1.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;

    internal class MmStatusChangedV1Notification : IMmStatusChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;


        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Multimodal;

        public static byte SubcmdId { get; } = 0x01;


        /// <summary>
        /// FromBytes reads indexes 0 to 2 without a size check, so callers should pass lists that
        /// CanDeserialize(bytes) accepts (at least four bytes with matching ids).
        /// </summary>
        public MmStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var ready        = FromBytes(rawBytes, out remainingBytes);

            // when there are remaining bytes, we only want to keep the raw bytes of the command
            _rawBytes        = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

            Ready = ready;
        }


        public byte Length { get; }

        public bool Ready { get; }


        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// With ready true, the output is [Multimodal group id, 0x01, 0x01, 0x01]; with ready
        /// false, the last byte is 0x00.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready)
        {
            var bytes = new List<byte>();

            // cmd id
            bytes.AddRange(((int)CmdId).ToBigEndianBytes(1));

            // subcmd id
            bytes.Add(SubcmdId);

            // length 
            byte lengthTmp = 1;
            bytes.Add(lengthTmp);

            // ready
            byte readyTmp = 0x00;
            if (ready) readyTmp |= 0x01;
            bytes.Add(readyTmp);

            return bytes;
        }

        public static bool FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != (byte)CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            
            // The length counts the payload bytes after the three header bytes, so this
            // notification ends at index length + 3.
            var lengthTmp = bytes[2];
            
            // When the flags byte is absent, Ready decodes as false instead of throwing.
            var readyTmp = bytes.Count >= 4 && ((bytes[3] >> 0) & 0x01) > 0;

            // For example, 6 bytes with length 1 leave indexes 4 and 5 as the remaining bytes.
            remainingBytes = bytes.Count > lengthTmp + 3 ? bytes.SliceArray(lengthTmp + 3, bytes.Count - (lengthTmp + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return readyTmp;
        }
        
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // The group id is compared through PiccoloEventGroupId, not the EnsEventGroupIds
            // CmdId. ArgumentBytes needs at least two bytes here.
            if (notification.GroupId != PiccoloEventGroupId.Multimodal) return false; // expected - confirming CmdId (CmdId)
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 2) return false; // has insufficient bytes to deserialize
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Four bytes are needed: group id, event id, length and the flags byte; the length
            // value itself is not checked.
            if (bytes.Count < 4) return false; // not enough bytes to deserialize
            if (bytes[0] != (byte)CmdId) return false; // unexpected cmdId value (CmdId)
            if (bytes[1] != SubcmdId) return false; // unexpected subcmdId value
            return true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder(nameof(MmStatusChangedV1Notification) + "(");
            sb.Append($"{nameof(SubcmdId)}: {SubcmdId}");
            sb.Append($", {nameof(Length)}: {Length}");
            sb.Append($", {nameof(Ready)}: {Ready}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}

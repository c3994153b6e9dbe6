/*
 * Parses and builds the five-byte UI notification for subcommand 8. It carries a single two-byte
 * local UI event code after the group, subcommand and length bytes, with no object id. The
 * constructor runs FromBytes, keeps only this message's bytes for GetBytes, and stores the decoded
 * event. CanDeserialize screens a raw frame or a split notification beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.Extensions.System;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiLocalUiEventV1Notification : IUiLocalUiEventV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        public static byte SubcmdId { get; } = 8;
        public UiLocalUiEventV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var eventId = FromBytes(rawBytes, out remainingBytes);
            // With trailing bytes present, only the first remainingBytes.Offset bytes are copied
            // for GetBytes; otherwise the input is kept unchanged.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            EventId = eventId;
        }


        public byte Length { get; }
        public LocalUiEvents EventId { get; }
        

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The length byte 2 counts only the event-code bytes. For example, event code 3 gives 06
        /// 08 02 00 03.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(LocalUiEvents eventId)
        {
            var bytes = new List<byte>();
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(8);
            bytes.Add(2);
            bytes.AddRange(((int) eventId).ToBigEndianBytes(2));
            return bytes;
        }

        /// <summary>
        /// Bytes 0 to 2 are read unchecked. With fewer than five bytes, the event falls back to the
        /// enum default instead of throwing. Anything past length plus three bytes goes to
        /// remainingBytes.
        /// </summary>
        public static LocalUiEvents FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 6) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length = bytes[2];
            var eventId = bytes.Count >= 5 ? (LocalUiEvents) bytes.GetUInt16(3) : default;
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return eventId;
        }
        
        /// <summary>
        /// The minimum of 3 is the raw minimum of 5 less the two leading id bytes. No object id is
        /// compared because this frame carries none.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 3) return false;
            return true;
        }
        
        /// <summary>
        /// Checks only size, group and subcommand; the event code itself is not validated.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 5) return false;
            if (bytes[0] != 6) return false;
            if (bytes[1] != SubcmdId) return false;
            return true;
        }
        
        public override string ToString()
        {
            var message = new StringBuilder("UiLocalUiEventV1Notification(");
            message.Append($"SubcmdId: {SubcmdId}");
            message.Append($", Length: {Length}");
            message.Append($", EventId: {EventId}");
            message.Append(")");
            return message.ToString();
        }
    }

}

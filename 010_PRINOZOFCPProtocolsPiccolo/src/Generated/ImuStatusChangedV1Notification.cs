/*
 * Represents the IMU status-changed notification: a three-byte header plus one bit-field byte that
 * holds two flags. The constructor parses the raw bytes with FromBytes, keeps only the bytes it
 * consumed for GetBytes, and exposes the declared length and both flags. ToBytes builds the same
 * layout. The two CanDeserialize overloads test either a parsed event notification or a raw byte
 * list before a notification is constructed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Notifies when IMU status has changed.
    /// </summary>
    internal class ImuStatusChangedV1Notification : IImuStatusChangedV1Notification
    {
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.IMU;
        public static byte SubcmdId { get; } = 0x01;
        
        /// <summary>
        /// Holds only this notification's own bytes, so GetBytes leaves out any data that followed
        /// it.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;
        
        public ImuStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, ready, streamReady) = FromBytes(rawBytes, out remainingBytes);

            // When trailing data exists, the bytes before remainingBytes.Offset are copied out.
            // Otherwise the input list is kept as given.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            
            Length = length;
            
            Ready = ready;
            
            StreamReady = streamReady;
        }
        
        /// <inheritdoc />
        public byte Length { get; }
        
        /// <inheritdoc />
        public bool Ready { get; }
        
        /// <inheritdoc />
        public bool StreamReady { get; }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        
        public static IReadOnlyList<byte> ToBytes(bool ready, bool streamReady)
        {
            var byteList = new List<byte>();
            
            // The first byte is the value 0x09 that FromBytes and the raw CanDeserialize check. It
            // is followed by the sub-id 0x01 and a parameter length of 1.
            byteList.AddRange(((int)0x09).ToBigEndianBytes(1));
            
            byteList.Add(0x01);
            
            byte paramLen = 1;
            byteList.Add(paramLen);
            
            // Bit 0 carries Ready and bit 1 carries StreamReady. Both true gives 0x03, so the
            // whole frame is [0x09, 0x01, 0x01, 0x03].
            byte bitField0 = 0;
            if(ready)
            {
                bitField0 |= 1 << 0;
            }
            if(streamReady)
            {
                bitField0 |= 1 << 1;
            }
            byteList.Add(bitField0);
            
            return byteList;
        }
        
        public static (byte length, bool ready, bool streamReady) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes 0 to 2 are read without a Count check, so at least the three header bytes
            // must be present.
            if (bytes[0] != 0x09)
            {throw new PiccoloProtocolCommandException("Unexpected cmdId value");}

            if (bytes[1] != SubcmdId)
            {throw new PiccoloProtocolCommandException("Unexpected subcmdId value");}

            var length = bytes[2];
            
            // With fewer than four bytes, both flags decode as false instead of throwing. Bits
            // above bit 1 are ignored.
            var ready = bytes.Count >= 0x04 && (bytes[3] & (1 << 0)) != 0;
            
            var streamReady = bytes.Count >= 0x04 && (bytes[3] & (1 << 1)) != 0;
            
            // The remainder starts after the declared length. With length 1 and six bytes, the
            // last two bytes are returned.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, ready, streamReady);
        }
        
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // If this notification is not mapped to the IMU command set, return false
            if(notification.GroupId != PiccoloEventGroupId.IMU) { return false; }

            // If this notification's command do not match, return false
            if(notification.EventId != SubcmdId) { return false; }
            
            // If the bytes parameters length is too small, return false
            if(notification.ArgumentBytes.Count < 2) { return false; }
            
            return true;
        }
        
        /// <summary>
        /// Requires four bytes, the header plus the flag byte, so a list that passes here can be
        /// given to FromBytes without reading past its end.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // If we don't have enough data, return false
            if(bytes.Count < 4) { return false; }
            
            // If this notification is not mapped to the IMU command set, return false
            if(bytes[0] != 0x09) { return false; }
            
            // If this notification's command do not match, return false
            if(bytes[1] != SubcmdId) { return false; }

            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Renders the sub-id, the length and both flags. For example:
            // ImuStatusChangedV1Notification(SubcmdId: 1, Length: 1, Ready: True, StreamReady:
            // False).
            var sb = new StringBuilder($"{nameof(ImuStatusChangedV1Notification)}(");
            sb.Append($"{nameof(SubcmdId)}: {SubcmdId}");
            sb.Append($", {nameof(Length)}: {Length}");
            sb.Append($", {nameof(Ready)}: {Ready}");
            sb.Append($", {nameof(StreamReady)}: {StreamReady}");
            sb.Append(")");

            return sb.ToString();
        }
    }
}

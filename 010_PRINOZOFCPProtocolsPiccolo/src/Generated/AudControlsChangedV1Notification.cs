/*
 * Represents and converts the audio controls-changed event notification. Its bytes are the Audio
 * event group id, sub-id 0x02, a length byte and up to two control bytes of bit flags. The
 * constructor decodes a raw buffer through FromBytes, keeps only the bytes this notification
 * consumed for GetBytes, and copies the length and four flags into read-only properties. ToBytes
 * builds the same layout from four booleans. The two CanDeserialize overloads are quick
 * pre-checks, on an already parsed notification or on raw bytes, before decoding is attempted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AudControlsChangedV1Notification : IAudControlsChangedV1Notification
    {
        /// <summary>
        /// Gets the cmdId of the notification
        /// </summary>
       public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Audio;
       /// <summary>
        /// Gets the subcmdId of the notification
        /// </summary>
       public static byte SubcmdId { get; } = 0x02;
       /// <summary>
       /// Holds only this notification's own bytes, not the trailing ones FromBytes hands back
       /// through remainingBytes.
       /// </summary>
       private readonly IReadOnlyList<byte> _rawBytes;

       public AudControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var fromObject = FromBytes(rawBytes, out remainingBytes);
            // remainingBytes.Offset is taken as the number of bytes this notification consumed.
            // With 8 raw bytes and a length byte of 2, decoding stops at index 5, so the first 5
            // bytes are copied and the last 3 are left to the caller. When nothing is left over,
            // the rawBytes reference itself is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;
            Length = fromObject.Length;
            InhibitAudioOutput = fromObject.InhibitAudioOutput;
            InhibitDtmfDetection = fromObject.InhibitDtmfDetection;
            ForceIndicatorLevel = fromObject.ForceIndicatorLevel;
            ForceDirectionalityCheck = fromObject.ForceDirectionalityCheck;
        }

        /// <summary>
        /// Length is the third byte as received, not a count this class computes.
        /// </summary>
        public byte Length { get; }
        public bool InhibitAudioOutput { get; }
        public bool InhibitDtmfDetection { get; }
        public bool ForceIndicatorLevel { get; }
        public bool ForceDirectionalityCheck { get; }

        /// <summary>
        /// Gets the raw bytes for the notification
        /// </summary>
        /// <returns>Byte data representing the Piccolo event notification</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }

        /// <summary>
        /// The result is always five bytes: the group id, sub-id 0x02, a fixed length of 2 and the
        /// two control bytes, where each unset flag leaves a zero bit.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool inhibitAudioOutput, bool inhibitDtmfDetection, bool forceIndicatorLevel, bool forceDirectionalityCheck)
        {
            var buffer = new List<byte>();
            // ========================= Length (Bitlength: 8 | BitOffset: 0) ========================= 
            
            buffer.AddRange(((int)EnsEventGroupIds.Audio).ToBigEndianBytes( 1));
            // ========================= CmdId (Bitlength: 8 | BitOffset: 8) ========================= 
            
            buffer.Add(0x02);
            // ========================= DataStart (Bitlength: 0 | BitOffset: 16) ========================= 
            var controlByte1 = (byte)0;
            // In the first control byte, bit 1 (0x02) carries InhibitAudioOutput and bit 2 (0x04)
            // carries InhibitDtmfDetection. Bit 0 stays clear.
            if (inhibitAudioOutput)
            {
                controlByte1 |= 0B_0000_0010;
            }
            if (inhibitDtmfDetection)
            {
                controlByte1 |= 0B_0000_0100;
            }
            // In the second control byte, bit 0 (0x01) is ForceIndicatorLevel and bit 1 (0x02) is
            // ForceDirectionalityCheck. For example, all four flags true give control bytes 0x06
            // and 0x03.
            var controlByte2 = (byte)0;
            if (forceIndicatorLevel)
            {
                controlByte2 |= 0B_0000_0001;
            }
            if (forceDirectionalityCheck)
            {
                controlByte2 |= 0B_0000_0010;
            }

            // This fixed 2 is the length byte and matches the two control bytes after it, so
            // FromBytes ends this notification at index 5.
            buffer.Add(0x02);
            buffer.Add(controlByte1);
            buffer.Add(controlByte2);


            return buffer;
        }

        /// <summary>
        /// Needs at least three bytes, since the group id, sub-id and length byte are indexed
        /// directly.
        /// </summary>
        public static (byte Length, bool InhibitAudioOutput, bool InhibitDtmfDetection, bool ForceIndicatorLevel, bool ForceDirectionalityCheck) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // ========================= Length (Bitlength: 8 | BitOffset: 0) ========================= 
            if (bytes[0] != (int)EnsEventGroupIds.Audio) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // ========================= CmdId (Bitlength: 8 | BitOffset: 8) ========================= 
            
            var cmdId = bytes[1];
            if (cmdId != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // ========================= DataStart (Bitlength: 0 | BitOffset: 16) ========================= 
            
            var length = bytes[2];
            // A control byte missing from a short buffer makes its flags false instead of
            // throwing. A 4-byte input, for instance, yields false for both second-byte flags.
            var byte2 = bytes.Count >= 4;
            var inhibitAudioOutput = byte2 && (bytes[3] & 0B_0000_0010) != 0;
            var inhibitDtmfDetection = byte2 && (bytes[3] & 0B_0000_0100) != 0;
            var byte3 = bytes.Count >= 5;
            var forceIndicatorLevel = byte3 && (bytes[4] & 0B_0000_0001) != 0;
            var forceDirectionalityCheck = byte3 && (bytes[4] & 0B_0000_0010) != 0;
            // Anything past the three header bytes plus the declared length is returned as
            // remaining. With length 2 and 7 bytes in total, the last 2 bytes come back.
            remainingBytes = bytes.Count > length + 3
                ? PiccoloProtocolExtensions.SliceArray(bytes, length + 3, bytes.Count - (length + 3))
                : PiccoloProtocolExtensions.EmptyByteArray;


            return (length, inhibitAudioOutput, inhibitDtmfDetection, forceIndicatorLevel, forceDirectionalityCheck);
        }

        /// <summary>
        /// Checks the parsed group and event ids and requires at least three argument bytes; the
        /// flag bits are not read.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Audio)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            
            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Requires at least five bytes, a first byte equal to 5 and a second byte equal to 2, the
        /// SubcmdId value. The length byte is not examined.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 5)
            {
                return false;
            }
            if (bytes[0] != 5)
            {
                return false;
            }
            if (bytes[1] != 2)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// The output lists SubcmdId and the decoded properties; the raw bytes are not included.
        /// </summary>
        public override string ToString()
        {
            var output = new StringBuilder("AudControlsChangedV1Notification(");
            output.Append($"SubcmdId: {AudControlsChangedV1Notification.SubcmdId}");
            output.Append($", Length: {this.Length}");
            output.Append($", InhibitAudioOutput: {this.InhibitAudioOutput}");
            output.Append($", InhibitDtmfDetection: {this.InhibitDtmfDetection}");
            output.Append($", ForceIndicatorLevel: {this.ForceIndicatorLevel}");
            output.Append($", ForceDirectionalityCheck: {this.ForceDirectionalityCheck}");
            output.Append(")");
            return output.ToString();
        
        }
    }
}

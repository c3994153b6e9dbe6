/*
 * Represents the RF status-changed notification sent from the aid to the host, whose payload is a
 * single flags byte. The constructor runs FromBytes over a received frame, stores the decoded
 * flags and keeps the frame bytes for GetBytes, while ToBytes builds the same layout from four
 * booleans. The two CanDeserialize overloads let a caller test either an already parsed event
 * notification or a raw byte list before constructing an instance, since FromBytes throws when the
 * group or sub-command byte does not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Notification [Aid To Host] - Piccolo RF Status Changed - V1

    public interface IRfStatusChangedV1Notification  : IPiccoloNotification
    { 
		/// <summary>
		/// Value of the frame's third byte as received; ToBytes always writes 1, and parsing uses
		/// whatever arrives here to find where the frame ends.
		/// </summary>
		byte Length { get; }

        /**
         * Pass Value high indicates device is ready; low indicates device is not ready.
         */
        bool Ready { get; }

        /**
         * 0 - Base image 1 - Active image
         */
        bool ActiveImageType { get; }

        /**
         * High Speed Mode flag High indicates device is running in high speed mode Low indicates device is running in normal speed mode
         */
        bool HighSpeedMode { get; }

        /**
         * Bondable Mode High indicates device is in extended discovery mode for Bond creation Low indicates device is not in extended discovery mode for Bond creation
         */
        bool BondableMode { get; }

        IReadOnlyList<byte> GetBytes();
    }

    
    internal class RfStatusChangedV1Notification : IRfStatusChangedV1Notification
    {
		/// <summary>
		/// Group and sub-command pair identifying this notification: bytes 0 and 1 of a frame must
		/// equal them or FromBytes throws.
		/// </summary>
		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public static byte SubcmdId { get; } = 0x01;
		
        private readonly IReadOnlyList<byte> _rawBytes;
        

        public RfStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var lengthParsed, var readyParsed, var activeImageTypeParsed, var highSpeedModeParsed, var bondableModeParsed) = FromBytes(rawBytes, out remainingBytes);
			
            // When bytes follow this frame, only the first remainingBytes.Offset bytes are copied
            // into a new array, so GetBytes returns the frame without the trailing data; with
            // nothing remaining, the input list itself is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
			
            Length = lengthParsed;
            Ready = readyParsed;
            ActiveImageType = activeImageTypeParsed;
            HighSpeedMode = highSpeedModeParsed;
            BondableMode = bondableModeParsed;
        }

        public byte Length { get; }
        public bool Ready { get; }
        public bool ActiveImageType { get; }
        public bool HighSpeedMode { get; }
        public bool BondableMode { get; }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Builds a four-byte frame of group, sub-command 0x01, length 1 and the flags byte; for
        /// example ready and highSpeedMode set give flags 0x01 | 0x04 = 0x05, the other two bits
        /// staying clear.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool activeImageType, bool highSpeedMode, bool bondableMode)
        {
            var dataBytes = new List<byte> { };
            dataBytes.AddRange(((int)EnsEventGroupIds.RF).ToBigEndianBytes(1)); // Protocol Service ID
			dataBytes.Add(SubcmdId); // Cmd/Notif ID
			
			byte length = 0x01; // Length values between (0x01)-(0x01)
            dataBytes.Add(length);
			
			byte flagsParsed = 0x00;
            if (ready) flagsParsed |= 0x01;
            if (activeImageType) flagsParsed |= 0x02;
            if (highSpeedMode) flagsParsed |= 0x04;
            if (bondableMode) flagsParsed |= 0x08;
            dataBytes.Add(flagsParsed);
			
            return dataBytes;
        }

        
        public static (byte length, bool readyParsed, bool activeImageTypeParsed, bool highSpeedModeParsed, bool bondableModeParsed) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes 0 to 2 are read with no count check, so input of fewer than three bytes
            // fails in the list indexer; CanDeserialize(bytes) asks for four.
            if (bytes[0] != (byte)EnsEventGroupIds.RF) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			
			var length = (byte)bytes[2];

            // Each flag is one of bits 0 to 3 of the fourth byte; a three-byte frame leaves all
            // four false instead of failing.
            var readyParsed = bytes.Count >= 4 && (bytes[3] & 0x01) != 0;
            var activeImageTypeParsed = bytes.Count >= 4 && (bytes[3] & 0x02) != 0;
            var highSpeedModeParsed = bytes.Count >= 4 && (bytes[3] & 0x04) != 0;
            var bondableModeParsed = bytes.Count >= 4 && (bytes[3] & 0x08) != 0;
			
			// The frame spans three header bytes plus length payload bytes; for example length 1
			// with six input bytes leaves the last two as remainingBytes, while exactly four input
			// bytes give the shared empty array.
			remainingBytes = bytes.Count > length+3 ? bytes.SliceArray(length+3, bytes.Count - (length+3)) : PiccoloProtocolExtensions.EmptyByteArray;
			
            return (length, readyParsed, activeImageTypeParsed, highSpeedModeParsed, bondableModeParsed);
        }
		

        /// <summary>
        /// Accepts an event notification only when it is in the RF group, has event id 0x01 and
        /// carries at least two argument bytes.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 2) return false;
			
            return true;
        }

        /// <summary>
        /// Requiring four bytes means FromBytes will read a real flags byte rather than defaulting
        /// every flag to false.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 4) return false;
            if (bytes[0] != (byte)EnsEventGroupIds.RF) return false;
            if (bytes[1] != SubcmdId) return false;
			
            return true;
        }

        /// <summary>
        /// Lists the sub-command and every decoded field, for logging.
        /// </summary>
        public override string ToString() => new StringBuilder("RfStatusChangedV1Notification(")
            .Append($"SubcmdId: {SubcmdId}")
            .Append($", Length: {Length}")
            .Append($", Ready: {Ready}")
            .Append($", ActiveImageType: {ActiveImageType}")
            .Append($", HighSpeedMode: {HighSpeedMode}")
            .Append($", BondableMode: {BondableMode}")
            .Append(")")
            .ToString();
    }
}

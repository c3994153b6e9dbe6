using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Notification [Aid To Host] - Piccolo RF Status Changed - V1.B

    public interface IRfStatusChangedV1bNotification  : IPiccoloNotification
    { 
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

        /**
         * BLE E2E Connection Indicator High indicates a BLE E2E connection has been established Low indicates the BLE E2E is NOT connected
         */
        bool BleE2eConnected { get; }

        /**
         * Radio XAP FW image type Indicator. NOTE: This bit is NOT expected to be set in a REAL BUILD
         */
        bool RadioDebugImage { get; }

    }

    
    /// <summary>
    /// Parses a V1.B RF status notification: RF group byte, sub-command 0x01, a length byte, then
    /// one flag byte; any bytes past 3 + length are handed back as remainingBytes.
    /// </summary>
    internal class RfStatusChangedV1bNotification : IRfStatusChangedV1bNotification
    {
		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public static byte SubcmdId { get; } = 0x01;
		
        private readonly IReadOnlyList<byte> _rawBytes;
        

        public RfStatusChangedV1bNotification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var lengthParsed, var readyParsed, var activeImageTypeParsed, var highSpeedModeParsed, var bondableModeParsed, var bleE2eConnectedParsed, var radioDebugImageParsed) = FromBytes(rawBytes, out remainingBytes);
			
            // When trailing bytes follow, keep only the bytes up to their offset so GetBytes
            // returns just this message; otherwise the input list itself is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
			
            Length = lengthParsed;
            Ready = readyParsed;
            ActiveImageType = activeImageTypeParsed;
            HighSpeedMode = highSpeedModeParsed;
            BondableMode = bondableModeParsed;
            BleE2eConnected = bleE2eConnectedParsed;
            RadioDebugImage = radioDebugImageParsed;
        }

        public byte Length { get; }
        public bool Ready { get; }
        public bool ActiveImageType { get; }
        public bool HighSpeedMode { get; }
        public bool BondableMode { get; }
        public bool BleE2eConnected { get; }
        public bool RadioDebugImage { get; }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Always produces four bytes: group, sub-command, length 1, flags. Example: ready and
        /// bondableMode set gives a flag byte of 0x09.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool activeImageType, bool highSpeedMode, bool bondableMode, bool bleE2eConnected, bool radioDebugImage)
        {
            var dataBytes = new List<byte> { };
            dataBytes.AddRange(((int)EnsEventGroupIds.RF).ToBigEndianBytes(1)); // Protocol Service ID
			dataBytes.Add(SubcmdId); // Cmd/Notif ID
			
			byte length = 0x01; // Length values between (0x01)-(0x01)
            dataBytes.Add(length);
			
			// Bit layout must match FromBytes: 0x01 ready, 0x02 image type, 0x04 high speed, 0x08
			// bondable, 0x10 E2E connected, 0x20 debug image.
			byte flagsParsed = 0x00;
            if (ready) flagsParsed |= 0x01;
            if (activeImageType) flagsParsed |= 0x02;
            if (highSpeedMode) flagsParsed |= 0x04;
            if (bondableMode) flagsParsed |= 0x08;
            if (bleE2eConnected) flagsParsed |= 0x10;
            if (radioDebugImage) flagsParsed |= 0x20;
            dataBytes.Add(flagsParsed);
			
            return dataBytes;
        }

        
        /// <summary>
        /// Throws if the first two bytes are not the RF group and sub-command 0x01; fewer than
        /// three bytes fails on indexing before any length check.
        /// </summary>
        public static (byte length, bool readyParsed, bool activeImageTypeParsed, bool highSpeedModeParsed, bool bondableModeParsed, bool bleE2eConnectedParsed, bool radioDebugImageParsed) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != (byte)EnsEventGroupIds.RF) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			
			var length = (byte)bytes[2];

            // With only three bytes every flag reads as false instead of throwing.
            var readyParsed = bytes.Count >= 4 && (bytes[3] & 0x01) != 0;
            var activeImageTypeParsed = bytes.Count >= 4 && (bytes[3] & 0x02) != 0;
            var highSpeedModeParsed = bytes.Count >= 4 && (bytes[3] & 0x04) != 0;
            var bondableModeParsed = bytes.Count >= 4 && (bytes[3] & 0x08) != 0;
            var bleE2eConnectedParsed = bytes.Count >= 4 && (bytes[3] & 0x10) != 0;
            var radioDebugImageParsed = bytes.Count >= 4 && (bytes[3] & 0x20) != 0;
			
			// The declared length, not the flag count, decides where the next message starts.
			// Example: length 1 in a 6-byte buffer leaves bytes 4 and 5 as remaining.
			remainingBytes = bytes.Count > length+3 ? bytes.SliceArray(length+3, bytes.Count - (length+3)) : PiccoloProtocolExtensions.EmptyByteArray;
			
            return (length, readyParsed, activeImageTypeParsed, highSpeedModeParsed, bondableModeParsed, bleE2eConnectedParsed, radioDebugImageParsed);
        }
		

        /// <summary>
        /// Accepts any RF event with sub-command 0x01 and at least two argument bytes; the V1
        /// parser matches the same test, so the caller decides which version applies.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 2) return false;
			
            return true;
        }

        /// <summary>
        /// Requires the flag byte to be present, unlike FromBytes, which tolerates its absence.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 4) return false;
            if (bytes[0] != (byte)EnsEventGroupIds.RF) return false;
            if (bytes[1] != SubcmdId) return false;
			
            return true;
        }

        public override string ToString() => new StringBuilder("RfStatusChangedV1bNotification(")
            .Append($"SubcmdId: {SubcmdId}")
            .Append($", Length: {Length}")
            .Append($", Ready: {Ready}")
            .Append($", ActiveImageType: {ActiveImageType}")
            .Append($", HighSpeedMode: {HighSpeedMode}")
            .Append($", BondableMode: {BondableMode}")
            .Append($", BleE2eConnected: {BleE2eConnected}")
            .Append($", RadioDebugImage: {RadioDebugImage}")
            .Append(")")
            .ToString();
    }
}

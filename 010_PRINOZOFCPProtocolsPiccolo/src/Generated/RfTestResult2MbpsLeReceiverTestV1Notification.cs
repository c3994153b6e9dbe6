/*
 * Represents the aid-to-host result of the 2 Mbps LE receiver test, carrying a pass/fail flag, a
 * test id and a 16-bit result. The constructor decodes a frame with FromBytes, keeps the frame
 * bytes for GetBytes and checks the result's bounds, and ToBytes writes the same seven-byte
 * layout. The test id at byte 4 tells this notification apart from the transmitter result, which
 * shares the RF group and sub-command 0x05, so FromBytes and both CanDeserialize overloads check
 * it.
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
    // Notification [Aid To Host] - Piccolo RF Test Result - 2Mbps LE Receiver - V1

    public interface IRfTestResult2MbpsLeReceiverTestV1Notification  : IPiccoloNotification
    { 
		byte Length { get; }

        /**
         * Pass/Fail Flag: 0x00: Failed 0x01: Passed
         */
        bool Passfail { get; }

        /**
         * Test Result: Upper [16] bits(MS 16 bits) : Antenna Gain * 1000 Lower [16] bits (LS 16 bits: Sensitivity Value * 10 Sensitivity : (nominal, m-a-a) -07d0 (-2000), 22 Ohms LB, -40 degrees Antenna Gain value: This field is antenna Gain * 1000 given by user E.g.: Antenna Gain = 5.4 dB then the Antenna Gain value is 5.4 * 1000 = 5400
         */
        ushort TestResults { get; }

    }

    
    internal class RfTestResult2MbpsLeReceiverTestV1Notification : IRfTestResult2MbpsLeReceiverTestV1Notification
    {
		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public static byte SubcmdId { get; } = 0x05;
		/// <summary>
		/// Expected test id; FromBytes throws and CanDeserialize returns false when a frame carries
		/// any other value.
		/// </summary>
		public static RfTestIds TestId { get; } = RfTestIds.Start2MbpsLeReceiverTest;

        private readonly IReadOnlyList<byte> _rawBytes;
        

        public RfTestResult2MbpsLeReceiverTestV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var lengthParsed, var passfailParsed, var testResultsParsed) = FromBytes(rawBytes, out remainingBytes);
			
            // With trailing bytes present, the first remainingBytes.Offset bytes are copied out so
            // GetBytes returns this frame alone; otherwise the input list is kept as is.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
			
            Length = lengthParsed;
            Passfail = passfailParsed;
            TestResults = testResultsParsed;
			
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(TestResults, nameof(TestResults), (ushort)0x0000, (ushort)0xFFFF);
        }

        public byte Length { get; }
        public bool Passfail { get; }
        public ushort TestResults { get; }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Layout: group, 0x05, length 4, pass/fail as 0x01 or 0x00, test id, then the result as
        /// two big-endian bytes; for example a pass with result 0x1234 ends 01, test id, 12, 34.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool passfail, ushort testResults)
        {
            var dataBytes = new List<byte> { };
            dataBytes.AddRange(((int)EnsEventGroupIds.RF).ToBigEndianBytes(1)); // Protocol Service ID
			dataBytes.Add(SubcmdId); // Cmd/Notif ID
			
			byte length = 0x04; // Length values between (0x04)-(0x04)
            dataBytes.Add(length);
			
			dataBytes.Add(passfail ? (byte)0x01 : (byte)0x00);
			
			dataBytes.AddRange(((int)RfTestIds.Start2MbpsLeReceiverTest).ToBigEndianBytes(1)); // Test Id
			
			dataBytes.AddRange(testResults.ToBigEndianBytes(2));
			
            return dataBytes;
        }

        
        public static (byte length, bool passfailParsed, ushort testResultsParsed) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != (byte)EnsEventGroupIds.RF) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			
			var length = (byte)bytes[2];

            // Only bit 0 decides the flag, so a byte of 0x03 also reads as passed.
            var passfailParsed = bytes.Count >= 4 && ((bytes[3]&0x01) != 0);
			
			// Byte 4 is read whatever the count, so input must hold at least five bytes to reach
			// this comparison; a different test id throws.
			if (((RfTestIds)bytes[4]) != TestId) throw new PiccoloProtocolCommandException("Unexpected testId value");
			
            // Reads indexes 5 and 6, the positions ToBytes fills big-endian; input shorter than
            // seven bytes yields 0 instead.
            var testResultsParsed = bytes.Count < 7 ? (ushort)0 : bytes.GetUInt16(5, true);
			
			// With length 4 the frame is seven bytes; a nine-byte input leaves its last two as
			// remainingBytes.
			remainingBytes = bytes.Count > length+3 ? bytes.SliceArray(length+3, bytes.Count - (length+3)) : PiccoloProtocolExtensions.EmptyByteArray;
			
            return (length, passfailParsed, testResultsParsed);
        }
		

        /// <summary>
        /// For an already parsed event, the test id sits at argument index 2, and at least five
        /// argument bytes are required.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 5) return false;
			if (notification.ArgumentBytes[2] != (uint)TestId) return false;
			if (notification.ArgumentBytes.Count < 5) return false;
			
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Seven bytes cover header, flag, test id and both result bytes, so FromBytes then
            // reads real values rather than defaults.
            if (bytes.Count < 7) return false;
            if (bytes[0] != (byte)EnsEventGroupIds.RF) return false;
            if (bytes[1] != SubcmdId) return false;
			if (bytes[4] != (byte)TestId) return false;
			
            return true;
        }

        public override string ToString() => new StringBuilder("RfTestResult2MbpsLeReceiverTestV1Notification(")
            .Append($"SubcmdId: {SubcmdId}")
            .Append($", Length: {Length}")
            .Append($", Passfail: {Passfail}")
            .Append($", TestId: {TestId}")
            .Append($", TestResults: {TestResults}")
            .Append(")")
            .ToString();
    }
}

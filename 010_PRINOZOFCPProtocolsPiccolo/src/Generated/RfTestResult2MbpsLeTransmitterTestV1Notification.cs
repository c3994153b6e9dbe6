/*
 * Represents the aid-to-host result of the 2 Mbps LE transmitter test: a pass/fail flag, the test
 * id and a 16-bit result. FromBytes validates group, sub-command and test id and decodes the
 * fields; the constructor stores them, keeps the frame bytes for GetBytes and checks the result's
 * bounds. ToBytes emits the same seven-byte frame, and the CanDeserialize overloads screen parsed
 * events or raw bytes first. Sub-command 0x05 is shared with the receiver result, so the test id
 * byte is what separates the two.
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
    // Notification [Aid To Host] - Piccolo RF Test Result - 2Mbps LE Transmitter - V1

    public interface IRfTestResult2MbpsLeTransmitterTestV1Notification  : IPiccoloNotification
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

    
    internal class RfTestResult2MbpsLeTransmitterTestV1Notification : IRfTestResult2MbpsLeTransmitterTestV1Notification
    {
		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public static byte SubcmdId { get; } = 0x05;
		/// <summary>
		/// Test id every accepted frame must carry at byte 4; any other value makes FromBytes
		/// throw.
		/// </summary>
		public static RfTestIds TestId { get; } = RfTestIds.Start2MbpsLeTransmitterTest;

        private readonly IReadOnlyList<byte> _rawBytes;
        

        public RfTestResult2MbpsLeTransmitterTestV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var lengthParsed, var passfailParsed, var testResultsParsed) = FromBytes(rawBytes, out remainingBytes);
			
            // If bytes follow the frame, the first remainingBytes.Offset bytes are copied into a
            // new array for GetBytes; if not, the given list is stored directly.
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
        /// Writes group, 0x05, length 4, a 0x01 or 0x00 pass/fail byte, the transmitter test id and
        /// the result high byte first; for example a failed test with result 0x00FF ends 00, test
        /// id, 00, FF.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool passfail, ushort testResults)
        {
            var dataBytes = new List<byte> { };
            dataBytes.AddRange(((int)EnsEventGroupIds.RF).ToBigEndianBytes(1)); // Protocol Service ID
			dataBytes.Add(SubcmdId); // Cmd/Notif ID
			
			byte length = 0x04; // Length values between (0x04)-(0x04)
            dataBytes.Add(length);
			
			dataBytes.Add(passfail ? (byte)0x01 : (byte)0x00);
			
			dataBytes.AddRange(((int)RfTestIds.Start2MbpsLeTransmitterTest).ToBigEndianBytes(1)); // Test Id
			
			dataBytes.AddRange(testResults.ToBigEndianBytes(2));
			
            return dataBytes;
        }

        
        public static (byte length, bool passfailParsed, ushort testResultsParsed) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != (byte)EnsEventGroupIds.RF) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			
			var length = (byte)bytes[2];

            // Bit 0 alone is tested, so any odd byte value counts as passed.
            var passfailParsed = bytes.Count >= 4 && ((bytes[3]&0x01) != 0);
			
			// Read without a count check, so input needs at least five bytes before this
			// comparison can run.
			if (((RfTestIds)bytes[4]) != TestId) throw new PiccoloProtocolCommandException("Unexpected testId value");
			
            // The result comes from indexes 5 and 6, where ToBytes places it big-endian; fewer
            // than seven bytes give 0.
            var testResultsParsed = bytes.Count < 7 ? (ushort)0 : bytes.GetUInt16(5, true);
			
			// The frame length is length+3, seven bytes for length 4; an eight-byte input leaves
			// one byte in remainingBytes.
			remainingBytes = bytes.Count > length+3 ? bytes.SliceArray(length+3, bytes.Count - (length+3)) : PiccoloProtocolExtensions.EmptyByteArray;
			
            return (length, passfailParsed, testResultsParsed);
        }
		

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 5) return false;
			// Argument index 2 holds the test id for a parsed event; at least five argument bytes
			// must be present.
			if (notification.ArgumentBytes[2] != (uint)TestId) return false;
			if (notification.ArgumentBytes.Count < 5) return false;
			
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Seven bytes is the full frame ToBytes writes, so passing here lets FromBytes decode
            // every field from real data.
            if (bytes.Count < 7) return false;
            if (bytes[0] != (byte)EnsEventGroupIds.RF) return false;
            if (bytes[1] != SubcmdId) return false;
			if (bytes[4] != (byte)TestId) return false;
			
            return true;
        }

        /// <summary>
        /// Includes the fixed test id next to the decoded fields, for logging.
        /// </summary>
        public override string ToString() => new StringBuilder("RfTestResult2MbpsLeTransmitterTestV1Notification(")
            .Append($"SubcmdId: {SubcmdId}")
            .Append($", Length: {Length}")
            .Append($", Passfail: {Passfail}")
            .Append($", TestId: {TestId}")
            .Append($", TestResults: {TestResults}")
            .Append(")")
            .ToString();
    }
}

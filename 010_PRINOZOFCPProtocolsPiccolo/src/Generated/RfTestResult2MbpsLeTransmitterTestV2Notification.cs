/*
 * Parses and builds the RF-group notification that carries a pass/fail flag and a 16-bit result
 * for one transmitter test. A frame is a leading 7, the subcommand 5, a length byte, a flags byte,
 * the test identifier 15 and two result bytes, seven bytes in all. The constructor runs FromBytes,
 * keeps this frame's bytes for GetBytes and hands any trailing bytes back through remainingBytes
 * so the caller can parse the next frame. The two CanDeserialize overloads let a caller test a raw
 * buffer or an event notification before constructing.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;


    internal class RfTestResult2MbpsLeTransmitterTestV2Notification : 
IRfTestResult2MbpsLeTransmitterTestV2Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public RfTestResult2MbpsLeTransmitterTestV2Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var bytes = FromBytes(rawBytes, out remainingBytes);

            // When bytes follow the frame, the first remainingBytes.Offset bytes are copied into a
            // new array so that GetBytes returns this frame alone; otherwise the caller's list is
            // kept as it is.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Passfail = bytes.Passfail;
            TestResults = bytes.TestResults;
            TestResults.ThrowIfOutOfBounds("TestResults", 0, ushort.MaxValue);
        }
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public static byte EnsSubcmd { get; } = 5;
        public byte Length { get; }
        public bool Passfail { get; }
        public static RfTestIds TestId { get; } = RfTestIds.Start2MbpsLeTransmitterTestV2;
        public ushort TestResults { get; }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(bool passfail, ushort testResults)
        {
            List<byte> items = new List<byte>();

            // Passing passfail true and testResults 300 writes 07 05 04 01 0F, then the two bytes
            // of 300 from ToBigEndianBytes(2).
            items.AddRange(7.ToBigEndianBytes(1));
            items.Add((byte)5);

            // Counts the bytes after the length byte: flags, test id and the two result bytes.
            byte length = 4;
            items.Add(length);

            items.Add(passfail ? (byte)1 : (byte)0);
            items.AddRange(15.ToBigEndianBytes(1));
            items.AddRange(testResults.ToBigEndianBytes(2));

            return items;
        }
                

        public static (byte Length, bool Passfail, ushort TestResults) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 7)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
            }
            if (bytes[1] != EnsSubcmd)
            {
                throw new PiccoloProtocolCommandException("Unexpected ensSubcmd value", null);
            }

            var length = bytes[2];
            // Only bit 0 of byte 3 is read, so a flags byte of 0x03 still reads as pass.
            var passfail = bytes.Count >= 4 ? (bytes[3] & 0b00000001) != 0 : default;

            if (bytes[4] != 15)
            {
                throw new PiccoloProtocolCommandException("Unexpected testId value", null);
            }

            // Reads bytes 5 and 6, where ToBytes puts the result; a buffer shorter than seven
            // bytes yields 0 instead of throwing.
            var testResults = bytes.Count >= 7 ? bytes.GetUInt16(5, true) : default(ushort);

            // The frame ends at length + 3 (two header bytes plus the length byte). With length 4
            // in a 10-byte buffer, the remainder is 3 bytes from index 7; a buffer of 7 bytes or
            // fewer gets the shared empty array.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, passfail, testResults);
        }


        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF)
            {
                return false;
            }
            if (notification.EventId != EnsSubcmd)
            {
                return false;
            }
            // This threshold is two below the raw overload's (5 against 7), and argument index 2
            // is compared with TestId where the raw check reads byte 4.
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            if (notification.ArgumentBytes[2] != (int)TestId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Needs the whole seven-byte frame, then checks the header bytes and the test id byte
            // but not the length byte.
            if (bytes.Count < 7)
            {
                return false;
            }
            if (bytes[0] != 7)
            {
                return false;
            }
            if (bytes[1] != EnsSubcmd)
            {
                return false;
            }
            if (bytes[4] != 15)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder("RfTestResult2MbpsLeTransmitterTestV2Notification(");
            result.Append($"EnsSubcmd: {EnsSubcmd}");
            result.Append($", Length: {this.Length}");
            result.Append($", Passfail: {this.Passfail}");
            result.Append($", TestId: {TestId}");
            result.Append($", TestResults: {this.TestResults}");
            result.Append(")");
            return result.ToString();
        }
    }
}

/*
 * Parses and builds the RF-group notification for an end-to-end advertising channel test: a
 * pass/fail flag followed by exactly 14 signed one-byte results. A frame is 7, the subcommand 5,
 * the length 16, a flags byte, the test identifier 1 and the 14 results, 19 bytes in all.
 * FromBytes checks the fixed bytes, takes bytes 5 onward as sbyte values and returns whatever
 * follows the frame. The constructor keeps the frame's bytes and rejects any result count other
 * than 14. ToString prints the results in hex.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;


    internal class RfTestResultE2eAdvertisingChannelTestV1Notification : 
IRfTestResultE2eAdvertisingChannelTestV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public RfTestResultE2eAdvertisingChannelTestV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var bytes = FromBytes(rawBytes, out remainingBytes);

            // Keeps only the first remainingBytes.Offset bytes when another frame follows, so that
            // GetBytes covers the 19 bytes of this one.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Passfail = bytes.Passfail;
            TestResults = bytes.TestResults;
            // FromBytes only guarantees at least 14 results, so this check also rejects extra
            // values and holds the count at exactly 14.
            if (TestResults.Count != 14)
            {
                throw new ArgumentOutOfRangeException("TestResults", FormattableString.Invariant($"Invalid data length of '{TestResults.Count}'. The buffer should have at least 14 byte(s) and at most 14 byte(s)."));
            }
        }
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public byte Length { get; }
        public bool Passfail { get; }
        public static byte SubcmdId { get; } = 5;
        public static RfTestIds TestId { get; } = RfTestIds.StartE2eAdvertisingChannelTest;
        public IReadOnlyList<sbyte> TestResults { get; }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(bool passfail, IReadOnlyList<sbyte> testResults)
        {
            List<byte> items = new List<byte>();

            items.AddRange(7.ToBigEndianBytes(1));
            items.Add((byte)5);

            // 16 = flags 1 + test id 1 + 14 results, giving a 19-byte frame with the three header
            // bytes.
            byte length = 16;
            items.Add(length);

            items.Add(passfail ? (byte)1 : (byte)0);
            items.AddRange(1.ToBigEndianBytes(1));
            // The header is already in the list when this throws, but the list is discarded with
            // the exception.
            if (testResults.Count != 14)
            {
                throw new ArgumentOutOfRangeException("testResults", FormattableString.Invariant($"Invalid data length of '{testResults.Count}'. The buffer should have at least 14 byte(s) and at most 14 byte(s)."));
            }

            for (int i = 0; i < testResults.Count; i++)
            {
                // The unchecked cast keeps the bit pattern, so a result of -10 is written as 0xF6.
                items.Add(unchecked((byte)testResults[i]));
            }

            return items;
        }
                

        public static (byte Length, bool Passfail, IReadOnlyList<sbyte> TestResults) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 7)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
            }
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value", null);
            }

            var length = bytes[2];
            var passfail = bytes.Count >= 4 ? (bytes[3] & 0b00000001) != 0 : default;

            if (bytes[4] != 1)
            {
                throw new PiccoloProtocolCommandException("Unexpected testId value", null);
            }

            // Takes the bytes from index 5 for the results. The cast through object makes the
            // values read back as signed, so 0xF6 becomes -10.
            var testResults = (sbyte[])(object)bytes.TakeRange(5, 19).ToArray();
            // A buffer that ends before the 14th result throws here. With 17 bytes, only 12
            // results are available.
            if (testResults.Length < 14)
            {
                throw new ArgumentOutOfRangeException("testResults", FormattableString.Invariant($"Bytes count is less than expected array length 14."));
            }

            // With length 16 the frame ends at index 19. Bytes from there on become
            // remainingBytes.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, passfail, testResults);
        }


        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF)
            {
                return false;
            }
            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            // 17 is two below the raw overload's 19. Argument index 2 is compared with TestId,
            // where the raw check reads byte 4.
            if (notification.ArgumentBytes.Count < 17)
            {
                return false;
            }
            if (notification.ArgumentBytes[2] != (int)TestId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 17)
            {
                return false;
            }
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // 19 bytes are the smallest buffer that holds all 14 results, so FromBytes will not
            // reach its short-buffer exception.
            if (bytes.Count < 19)
            {
                return false;
            }
            if (bytes[0] != 7)
            {
                return false;
            }
            if (bytes[1] != SubcmdId)
            {
                return false;
            }
            if (bytes[4] != 1)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder("RfTestResultE2eAdvertisingChannelTestV1Notification(");
            result.Append($"SubcmdId: {SubcmdId}");
            result.Append($", Length: {this.Length}");
            result.Append($", Passfail: {this.Passfail}");
            result.Append($", TestId: {TestId}");
            // Prints the count, then each result as two hex digits of its 8-bit pattern, so -10
            // appears as 0xF6.
            result.Append($", TestResults: [{this.TestResults.Count}]");
            result.Append(" ");
            for (int i = 0; i < this.TestResults.Count; i++)
            {
                result.Append($" 0x{this.TestResults[i]:X2}");
            }
            result.Append(")");
            return result.ToString();
        }
    }
}

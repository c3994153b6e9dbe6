using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Sent by slave when the Wireless RSSI value is available after receiving StartWirelessRssiV1 command
    /// </summary>
    internal class RfTestResultWirelessRssiV1Notification : IRfTestResultWirelessRssiV1Notification
    {
        /// <summary>
        /// Notification CommandId.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;

        /// <summary>
        /// Notification SubcmdId.
        /// </summary>
        public static byte SubcmdId { get; } = (byte)0x05;

        /// <summary>
        /// Test case related to the Test Result.
        /// </summary>
        public static RfTestIds TestId { get; } = RfTestIds.StartWirelessRssi;

        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Constructs RfTestResultWirelessRssiV1Notification.
        /// </summary>
        /// <param name="rawBytes">Bytes received from device.</param>
        /// <param name="remainingBytes">Bytes not used while constructing RfTestResultWirelessRssiV1Notification.</param>
		public RfTestResultWirelessRssiV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var fieldLength, var fieldPassfail, var fieldTestResult) = FromBytes(rawBytes, out remainingBytes);

            // When bytes remain, only the prefix up to where they start is copied, so GetBytes
            // returns just this notification and not what follows it.
            _rawBytes = (remainingBytes.Count > 0) ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

            Length = fieldLength;
            Passfail = fieldPassfail;
            TestResult = fieldTestResult;

            // The range check runs after the properties are set. A decoded value outside -128..127
            // therefore throws from the constructor rather than producing an object.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(TestResult, nameof(TestResult), (short)-128, (short)127);
        }

        /// <summary>
        /// This is the length byte as received. It counts the bytes after itself, and for this
        /// notification it is 4 (passfail, test id, two result bytes).
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Whether the Wireless RSSI test passed
        /// </summary>
        public bool Passfail { get; }

        /// <summary>
        /// The Wireless RSSI value received
        /// </summary>
        public short TestResult { get; }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Encode RfTestResultWirelessRssiV1Notification to byte array.
        /// </summary>
        /// <param name="passfail">Whether the Wireless RSSI test passed .</param>
        /// <param name="testResult">The Wireless RSSI value received .</param>
        /// <returns>Encoded RfTestResultWirelessRssiV1Notification</returns>
        public static IReadOnlyList<byte> ToBytes(bool passfail, short testResult)
        {
            // Wire layout: cmdId, subcmdId, length=4, passfail, testId, result high byte, result
            // low byte. That is 7 bytes in all, which matches the minimum in CanDeserialize.
            var result = new List<byte>(); // Create response buffer

            // command id
            result.AddRange(((int)RfTestResultWirelessRssiV1Notification.CmdId).ToBigEndianBytes(PiccoloProtocolExtensions.Sizes.byteLength1));

            // subcommand id
            result.Add(RfTestResultWirelessRssiV1Notification.SubcmdId);

            // calculate length
            byte length = 0x04;

            // length
            result.Add(length);

            // passfail
            result.Add((byte)(passfail ? 1 : 0));

            // test id
            result.AddRange(((int)RfTestResultWirelessRssiV1Notification.TestId).ToBigEndianBytes(PiccoloProtocolExtensions.Sizes.byteLength1));

            // test result
            result.AddRange(testResult.ToBigEndianBytes(PiccoloProtocolExtensions.Sizes.byteLength2));

            return result;
        }

        /// <summary>
        /// Decode the RfTestResultWirelessRssiV1Notification from byte array and returns its fields.
        /// Any remaining bytes is returned so that processing can continue.
        /// </summary>
        /// <param name="bytes">Encoded RfTestResultWirelessRssiV1Notification</param>
        /// <param name="remainingBytes">Any remaining bytes after parsing this notification.</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command deserialization fails.</exception>
        public static (byte length, bool passfail, short testResult) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // command id
            const int cmdIdIndex = 0;

            // Index 0 is read before any count check, so an empty list throws here rather than
            // reporting a protocol error.
            if (bytes[cmdIdIndex] != (int)RfTestResultWirelessRssiV1Notification.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // subcommand id
            const int subcmdIdIndex = 1;

            if (bytes[subcmdIdIndex] != RfTestResultWirelessRssiV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // length
            const int lengthIndex = 2;
            
            // length
            var length = bytes[lengthIndex];

            // passfail
            const int passfailIndex = 3;
            // Only bit 0 carries passfail. The other bits of that byte are ignored.
            const byte passfailMask = 0x01;

            // passfail
            var passfail = (bytes.Count >= passfailIndex + 1) && ((bytes[passfailIndex] & passfailMask) != 0);

            // test id
            const int testIdIndex = passfailIndex + 1;

            // The test id byte is read without a count check, so a buffer shorter than 5 bytes
            // throws on indexing.
            if (bytes[testIdIndex] != (int)RfTestResultWirelessRssiV1Notification.TestId)
            {
                throw new PiccoloProtocolCommandException("Unexpected testId value");
            }

            // test result
            const int testResultIndex = testIdIndex + 1;
            // A 16-bit width gives 2 bytes: 16 / BitByteWidth, with BitByteWidth being 8 bits per
            // byte.
            const int testResultDataBitWidth = 16;
            const int testResultByteLength = testResultDataBitWidth / PiccoloProtocolExtensions.BitByteWidth;

            // test result
            var testResult = (bytes.Count < testResultIndex + testResultByteLength) ? (short)0 : bytes.GetShort(testResultIndex, true);

            // The next message starts at 3 + length, which is the header plus the declared
            // payload. For example, length 4 in a 10-byte buffer leaves 3 bytes starting at offset
            // 7. If nothing is left, an empty segment is returned.
            remainingBytes = bytes.Count > lengthIndex + 1 + length ? bytes.SliceArray(lengthIndex + 1 + length, bytes.Count - (lengthIndex + 1 + length)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, passfail, testResult);
        }

        /// <summary>
        /// Determine whether we can deserialize a RfTestResultWirelessRssiV1Notification from the given notification.
        /// </summary>
        /// <param name="notification">Raw bytes to decode</param>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.RF)
            {
                return false;
            }

            if (notification.EventId != RfTestResultWirelessRssiV1Notification.SubcmdId)
            {
                return false;
            }

            // ArgumentBytes begins after group and event ids, so the test id sits at index 2 here,
            // against 4 in raw bytes.
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }

            if (notification.ArgumentBytes[2] != (int)RfTestResultWirelessRssiV1Notification.TestId)
            {
                return false;
            }

            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determine whether we can deserialize a RfTestResultWirelessRssiV1Notification from the given raw bytes.
        /// </summary>
        /// <param name="bytes">Raw bytes to decode</param>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Seven bytes is the full encoded size produced by ToBytes.
            if (bytes.Count < 7)
            {
                return false;
            }

            const int cmdIdIndex = 0;

            if (bytes[cmdIdIndex] != (int)RfTestResultWirelessRssiV1Notification.CmdId)
            {
                return false;
            }

            const int subcmdIdIndex = 1;

            if (bytes[subcmdIdIndex] != RfTestResultWirelessRssiV1Notification.SubcmdId)
            {
                return false;
            }

            // Test id follows cmdId, subcmdId, length and passfail.
            const int testIdIndex = 4;

            if (bytes[testIdIndex] != (int)TestId)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("RfTestResultWirelessRssiV1Notification(");

            stringBuilder.Append($"SubcmdId: {RfTestResultWirelessRssiV1Notification.SubcmdId}");
            stringBuilder.Append($", Length: {Length}");
            stringBuilder.Append($", Passfail: {Passfail}");
            stringBuilder.Append($", TestId: {RfTestResultWirelessRssiV1Notification.TestId}");
            stringBuilder.Append($", TestResult: {TestResult}");

            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
    }
}

/*
 * Parses and builds the five-byte RF-group notification that reports the pass/fail result of a CW
 * transmit test. A frame is 7, the subcommand 5 (EnsSubcmd), the length 2, a flags byte and the
 * test identifier 14. FromBytes checks the fixed bytes, reads the flag from bit 0 and splits off
 * anything after the frame. The constructor keeps the frame's bytes for GetBytes and passes the
 * remainder back to the caller. The CanDeserialize overloads test a buffer or an event
 * notification first, so that the throwing path is not taken.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;


    internal class RfTestResultCwTransmitTestV1Notification : 
IRfTestResultCwTransmitTestV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public RfTestResultCwTransmitTestV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var bytes = FromBytes(rawBytes, out remainingBytes);

            // When the buffer carries more than one frame, the first remainingBytes.Offset bytes
            // are copied. Otherwise the original list is reused.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Passfail = bytes;
        }
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public static byte EnsSubcmd { get; } = 5;
        public byte Length { get; }
        public bool Passfail { get; }
        public static RfTestIds TestId { get; } = RfTestIds.StartCwTransmitTest;
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(bool passfail)
        {
            List<byte> items = new List<byte>();

            // passfail false produces 07 05 02 00 0E.
            items.AddRange(7.ToBigEndianBytes(1));
            items.Add((byte)5);

            byte length = 2;
            items.Add(length);

            items.Add(passfail ? (byte)1 : (byte)0);
            items.AddRange(14.ToBigEndianBytes(1));
            return items;
        }
                

        public static bool FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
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
            // Only bit 0 counts, so 0x01 and 0xFF both read as pass.
            var passfail = bytes.Count >= 4 ? (bytes[3] & 0b00000001) != 0 : default;

            if (bytes[4] != 14)
            {
                throw new PiccoloProtocolCommandException("Unexpected testId value", null);
            }

            // With length 2 the frame stops at index 5. A 6-byte buffer yields a one-byte
            // remainder, and a 5-byte buffer yields the shared empty array.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return passfail;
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
            // The count of 3 is two below the raw overload's 5. Argument index 2 is matched
            // against TestId, as raw byte 4 is.
            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }
            if (notification.ArgumentBytes[2] != (int)TestId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Checks the five-byte minimum, the header and the test id. It does not check the
            // length byte.
            if (bytes.Count < 5)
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
            if (bytes[4] != 14)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder("RfTestResultCwTransmitTestV1Notification(");
            result.Append($"EnsSubcmd: {EnsSubcmd}");
            result.Append($", Length: {this.Length}");
            result.Append($", Passfail: {this.Passfail}");
            result.Append($", TestId: {TestId}");
            result.Append(")");
            return result.ToString();
        }
    }
}

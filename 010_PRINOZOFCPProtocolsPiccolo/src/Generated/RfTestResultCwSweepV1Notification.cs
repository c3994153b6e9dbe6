/*
 * Parses and builds the five-byte RF-group notification for a CW sweep result, which holds only a
 * pass/fail flag. A frame is 7, the subcommand 5, the length 2, a flags byte and the test
 * identifier 4. The constructor calls FromBytes, which throws on a wrong header or test id, keeps
 * the frame's bytes for GetBytes and returns any trailing bytes through remainingBytes. The
 * CanDeserialize overloads answer the same question without throwing, for a raw buffer or for an
 * event notification.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;


    internal class RfTestResultCwSweepV1Notification : IRfTestResultCwSweepV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public RfTestResultCwSweepV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var bytes = FromBytes(rawBytes, out remainingBytes);

            // Copies the leading remainingBytes.Offset bytes only when something follows the
            // frame. A buffer that is exactly one frame is kept as the caller passed it.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Passfail = bytes;
        }
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public byte Length { get; }
        public bool Passfail { get; }
        public static byte SubcmdId { get; } = 5;
        public static RfTestIds TestId { get; } = RfTestIds.StartCwSweep;
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(bool passfail)
        {
            List<byte> items = new List<byte>();

            // passfail true produces 07 05 02 01 04.
            items.AddRange(7.ToBigEndianBytes(1));
            items.Add((byte)5);

            byte length = 2;
            items.Add(length);

            items.Add(passfail ? (byte)1 : (byte)0);
            items.AddRange(4.ToBigEndianBytes(1));
            return items;
        }
                

        public static bool FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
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
            // Bit 0 of byte 3 is the result. A flags byte of 0x02 reads as fail.
            var passfail = bytes.Count >= 4 ? (bytes[3] & 0b00000001) != 0 : default;

            // The test id check comes after the flag read, so a buffer that is four bytes long
            // fails on this index.
            if (bytes[4] != 4)
            {
                throw new PiccoloProtocolCommandException("Unexpected testId value", null);
            }

            // The frame length is length + 3. With length 2 in an 8-byte buffer, 3 bytes from
            // index 5 are returned as the remainder.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return passfail;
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
            // This threshold is two below the raw overload's 5, and argument index 2 stands where
            // the raw check reads byte 4.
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
            // Accepts any buffer of at least five bytes with the right header and test id,
            // whatever its length byte says.
            if (bytes.Count < 5)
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
            if (bytes[4] != 4)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder("RfTestResultCwSweepV1Notification(");
            result.Append($"SubcmdId: {SubcmdId}");
            result.Append($", Length: {this.Length}");
            result.Append($", Passfail: {this.Passfail}");
            result.Append($", TestId: {TestId}");
            result.Append(")");
            return result.ToString();
        }
    }
}

/*
 * Parses and builds the RF-group notification for a crystal trim result: a pass/fail flag, a
 * one-byte capacitance and two signed 32-bit offsets. A frame is 7, the subcommand 5, the length
 * 11, a flags byte, the test identifier 32, the capacitance, then the offset and the default
 * offset at four bytes each, 14 bytes in all. FromBytes validates the header and test id, reads
 * the fields at fixed positions and returns whatever follows the frame. The constructor keeps this
 * frame's bytes and range-checks the capacitance before the object is usable.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;


    internal class RfTestResultCrystalTrimV1Notification : IRfTestResultCrystalTrimV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public RfTestResultCrystalTrimV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var bytes = FromBytes(rawBytes, out remainingBytes);

            // A remainder after the frame means the list holds more than this notification, so
            // only the first remainingBytes.Offset bytes are copied.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Passfail = bytes.Passfail;
            Capacitance = bytes.Capacitance;
            Offset = bytes.Offset;
            DefaultOffset = bytes.DefaultOffset;
            // A capacitance of 64 or more makes construction fail. The two offset checks span the
            // whole int range.
            Capacitance.ThrowIfOutOfBounds("Capacitance", 0, 63);
            Offset.ThrowIfOutOfBounds("Offset", int.MinValue, int.MaxValue);
            DefaultOffset.ThrowIfOutOfBounds("DefaultOffset", int.MinValue, int.MaxValue);
        }
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RF;
        public byte Length { get; }
        public bool Passfail { get; }
        public static byte SubcmdId { get; } = 5;
        public static RfTestIds TestId { get; } = RfTestIds.StartCrystalTrim;
        public byte Capacitance { get; }
        public int Offset { get; }
        public int DefaultOffset { get; }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(bool passfail, byte capacitance, int offset, int defaultOffset)
        {
            List<byte> items = new List<byte>();

            items.AddRange(7.ToBigEndianBytes(1));
            items.Add((byte)5);

            // 11 = flags 1 + test id 1 + capacitance 1 + offset 4 + default offset 4, giving a
            // 14-byte frame with the three header bytes.
            byte length = 11;
            items.Add(length);

            items.Add(passfail ? (byte)1 : (byte)0);
            items.AddRange(32.ToBigEndianBytes(1));
            items.AddRange(capacitance.ToBigEndianBytes(1));
            // The two offsets take bytes 6–9 and 10–13, the positions that FromBytes reads with
            // GetInt.
            items.AddRange(offset.ToBigEndianBytes(4));
            items.AddRange(defaultOffset.ToBigEndianBytes(4));
            return items;
        }
                

        public static (byte Length, bool Passfail, byte Capacitance, int Offset, int DefaultOffset) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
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
            // Only bit 0 of the flags byte decides the result.
            var passfail = bytes.Count >= 4 ? (bytes[3] & 0b00000001) != 0 : default;

            if (bytes[4] != 32)
            {
                throw new PiccoloProtocolCommandException("Unexpected testId value", null);
            }

            // Each field falls back to 0 when the buffer ends before it. A 12-byte buffer yields
            // the capacitance and the offset, but a DefaultOffset of 0.
            var capacitance = bytes.Count >= 6 ? bytes[5] : default(byte);
            var offset = bytes.Count >= 10 ? bytes.GetInt(6, true) : default(int);
            var defaultOffset = bytes.Count >= 14 ? bytes.GetInt(10, true) : default(int);

            // With length 11 the frame ends at index 14. Any bytes past that become
            // remainingBytes; otherwise the shared empty array is returned.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, passfail, capacitance, offset, defaultOffset);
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
            // 12 is two below the raw overload's 14. Argument index 2 holds the test id, which the
            // raw check reads at byte 4.
            if (notification.ArgumentBytes.Count < 12)
            {
                return false;
            }
            if (notification.ArgumentBytes[2] != (int)TestId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 12)
            {
                return false;
            }
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Fourteen bytes cover every field, so a buffer that passes here never hits the zero
            // fallbacks in FromBytes.
            if (bytes.Count < 14)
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
            if (bytes[4] != 32)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder("RfTestResultCrystalTrimV1Notification(");
            result.Append($"SubcmdId: {SubcmdId}");
            result.Append($", Length: {this.Length}");
            result.Append($", Passfail: {this.Passfail}");
            result.Append($", TestId: {TestId}");
            result.Append($", Capacitance: {this.Capacitance}");
            result.Append($", Offset: {this.Offset}");
            result.Append($", DefaultOffset: {this.DefaultOffset}");
            result.Append(")");
            return result.ToString();
        }
    }
}

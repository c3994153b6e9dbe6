/*
 * Decodes and encodes the reply to the analog read. The reply holds a length byte, a one-byte
 * return code, two 16-bit values, a four-byte unsigned fixed-point current and a 16-bit voltage,
 * twelve bytes in all. The constructor runs FromBytes, keeps just the bytes this reply used for
 * GetBytes and ToString, copies the fields and then range-checks them. FromBytes hands back any
 * bytes past the declared length, so a caller can go on decoding from there.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class SysReadPmicAnalogV1Response : ISysReadPmicAnalogV1Response {
        private readonly ArraySegment<byte> _rawBytes;
        public SysReadPmicAnalogV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
            var values = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow the reply, only the span from its start up to where the remainder
            // begins is kept. With no remainder, the whole input segment is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            ReturnCode = values.returnCode;
            PrimaryValue = values.primaryValue;
            AncillaryValue = values.ancillaryValue;
            ChannelCurrentValue = values.channelCurrentValue;
            ChannelVoltageValue = values.channelVoltageValue;
            // The range checks run after every field is set, so an out-of-range value throws from
            // the constructor and no object is produced.
            PrimaryValue.ThrowIfOutOfBounds(nameof(PrimaryValue), 0, 65535);
            AncillaryValue.ThrowIfOutOfBounds(nameof(AncillaryValue), 0, 65535);
            // The upper bound is 2^9 minus 2^-23, the largest value that fits in 9 integer and 23
            // fraction bits.
            ChannelCurrentValue.ThrowIfOutOfBounds(nameof(ChannelCurrentValue), 0.0, 511.99999988079071044921875);
            ChannelVoltageValue.ThrowIfOutOfBounds(nameof(ChannelVoltageValue), 0, 65535);
        }
        public byte Length { get; }
        public SysErrorCodes ReturnCode { get; }
        public UInt16 PrimaryValue { get; }
        public UInt16 AncillaryValue { get; }
        public double ChannelCurrentValue { get; }
        public UInt16 ChannelVoltageValue { get; }
        public static IReadOnlyList<byte> ToBytes(SysErrorCodes returnCode, UInt16 primaryValue, UInt16 ancillaryValue, double channelCurrentValue, UInt16 channelVoltageValue) {
            var bytes = new List<byte>();
            // Counts the bytes after the length byte: 1 + 2 + 2 + 4 + 2 = 11.
            byte length = 11;
            bytes.Add(length);
            bytes.AddRange(((int)returnCode).ToBigEndianBytes(1));
            bytes.AddRange(primaryValue.ToBigEndianBytes(2));
            bytes.AddRange(ancillaryValue.ToBigEndianBytes(2));
            // Unsigned, with 9 integer and 23 fraction bits; it fills four bytes, at offsets 6 to
            // 9 of the reply as FromBytes reads it.
            bytes.AddRange(channelCurrentValue.ToFixedPointBytes(0.0, 511.99999988079071044921875, false, 9, 23));
            bytes.AddRange(channelVoltageValue.ToBigEndianBytes(2));
            if (bytes.Count < 1) {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }
            return bytes;
        }
        public static (byte length, SysErrorCodes returnCode, UInt16 primaryValue, UInt16 ancillaryValue, double channelCurrentValue, UInt16 channelVoltageValue) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for SysReadPmicAnalogV1");
            // The length is taken from the low five bits, so at most 31 bytes may follow it.
            var length = (byte)(bytes.Array[bytes.Offset] & 0b00011111);
            // Throws unless the segment holds the length byte plus the declared number of bytes;
            // for example, length 11 needs at least 12.
            if (bytes.Count < length + 1) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for SysReadPmicAnalogV1");
            // Each field is read only when the segment reaches its last byte (offsets 1, 2–3, 4–5,
            // 6–9, 10–11) and is 0 otherwise.
            var returnCode = (SysErrorCodes)(bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] : 0);
            var primaryValue = bytes.Count < 4 ? (UInt16)0 : bytes.GetUInt16(2, true);
            var ancillaryValue = bytes.Count < 6 ? (UInt16)0 : bytes.GetUInt16(4, true);
            var channelCurrentValue = bytes.Count < 10 ? (double)0 : bytes.GetDoubleFromFixedPointBytes(6, 0.0, 511.99999988079071044921875, false, 9, 23);
            var channelVoltageValue = bytes.Count < 12 ? (UInt16)0 : bytes.GetUInt16(10, true);
            // The reply ends after the length byte plus length more bytes, and Math.Max keeps at
            // least the length byte consumed. With length 11 and 14 bytes given, the last 2 bytes
            // are the remainder.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, returnCode, primaryValue, ancillaryValue, channelCurrentValue, channelVoltageValue);
        }
        public override string ToString() {
            var sb = new StringBuilder($"{nameof(SysReadPmicAnalogV1Response)}(");
            sb.Append($"{nameof(Length)}: {Length}");
            sb.Append($", {nameof(ReturnCode)}: {ReturnCode}");
            sb.Append($", {nameof(PrimaryValue)}: {PrimaryValue}");
            sb.Append($", {nameof(AncillaryValue)}: {AncillaryValue}");
            sb.Append($", {nameof(ChannelCurrentValue)}: {ChannelCurrentValue}");
            sb.Append($", {nameof(ChannelVoltageValue)}: {ChannelVoltageValue}");
            // Shows only the bytes kept for this reply, as a count followed by hex.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString()}");
            sb.Append(")");
            return sb.ToString();
        }
        public IReadOnlyList<byte> GetBytes() {
            return _rawBytes;
        }
    }
}

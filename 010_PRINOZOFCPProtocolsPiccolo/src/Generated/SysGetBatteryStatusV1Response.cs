/*
 * Parses, validates and re-encodes the battery status reply: a length byte followed by a two-byte
 * voltage and a one-byte level. The constructor runs FromBytes, keeps the consumed slice of the
 * input for GetBytes and ToString, and range-checks the values. ToBytes produces the same layout
 * from values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Battery status
    /// </summary>
    internal class SysGetBatteryStatusV1Response : ISysGetBatteryStatusV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public SysGetBatteryStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // The consumed slice runs from rawBytes.Offset to remainingBytes.Offset, which relies
            // on remainingBytes pointing into the same array. With no remainder, the whole input
            // is kept. Example: in a 5-byte input whose fifth byte is left over, 4 bytes are kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = tuple.Length;
            Voltage = tuple.Voltage;
            Level = tuple.Level;

            Voltage.ThrowIfOutOfBounds(nameof(Voltage), ushort.MinValue, ushort.MaxValue);
            // Voltage is checked against the full ushort range and Level against 0 to 100.
            Level.ThrowIfOutOfBounds(nameof(Level), byte.MinValue, (byte)100);
        }

        /// <summary>
        /// Number of bytes in response
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Battery Voltage in millivolts, 0xFFFF, if voltage not supported
        /// </summary>
        public ushort Voltage { get; }

        /// <summary>
        /// A percentage value from 0 to 100
        /// </summary>
        public byte Level { get; }

        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level)
        {
            var bytes = new List<byte>();
            // The length byte counts the three bytes after it. Example: voltage 4000 and level 80
            // give 03 0F A0 50.
            var LengthA = (byte)3;
            {
                bytes.Add(LengthA);
            }
            {
                bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(voltage, 2));
            }
            {
                // Level is written as given, without the 0 to 100 check that the constructor
                // applies when the bytes are parsed back.
                bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(level, 1));
            }
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }
            return bytes;
        }

        public static (byte Length, ushort Voltage, byte Level) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for SysGetBatteryStatusV1");
            }

            var LengthA = bytes.Array[bytes.Offset];
            if (bytes.Count < LengthA + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for SysGetBatteryStatusV1");
            }
            // Fields not covered by the length byte read as 0. Length 1 yields voltage 0 and level
            // 0; length 2 reads the voltage but leaves level 0.
            var VoltageA = (LengthA + 1 < 3) ? (ushort)0 : bytes.GetUInt16(1);
            var LevelA = (LengthA + 1 < 4) ? (byte)0 : bytes.Array[bytes.Offset + 3];

            remainingBytes = bytes.Count > Math.Max(1, LengthA + 1) ? bytes.Skip(Math.Max(1, LengthA + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (LengthA, VoltageA, LevelA);
        }

        public override string ToString()
        {
            var sb = new StringBuilder("SysGetBatteryStatusV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Voltage: {Voltage}");
            sb.Append($", Level: {Level}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns only the bytes this response consumed, not the bytes that followed it.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

    }
}

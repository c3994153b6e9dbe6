using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class SysGetControlFlagsV1aResponse : ISysGetControlFlagsV1aResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public SysGetControlFlagsV1aResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // Trims stored raw bytes to this response, so GetBytes excludes any data that follows.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = tuple.Length;
            InhibitNvmUpdate = tuple.InhibitNvmUpdate;
            InhibitNvmHealthCheck = tuple.InhibitNvmHealthCheck;
            ForceLowBatteryStreamingThreshold = tuple.ForceLowBatteryStreamingThreshold;
        }

        /// <summary>
        /// Number of bytes in response
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// NVM Update Inhibited
        ///          0 = Device is allowed to commit the dynamic data to NVM, if needed in accordance with spec.
        ///          1 = Device is inhibited from committing dynamic data to NVM, AURA execution of end of day and other queries that could take
        /// several seconds will not work as desired.
        /// </summary>
        public bool InhibitNvmUpdate { get; }

        /// <summary>
        /// NVM Health Check Inhibit Reset Flag
        ///          0 = Device is allowed to reset if anticipated NVM wear-out is determined during a CommitData operation. This will allow memory
        /// cell refresh on Flash devices.
        ///          1 = Device is inhibited from resetting. Typically not desired, however can allow for full AURA execution of tasks like
        /// EndOfDay.
        /// </summary>
        public bool InhibitNvmHealthCheck { get; }

        /// <summary>
        /// Force Low Battery Streaming Threshold
        ///          0 = Low battery streaming when charge is at 0%
        ///          1= Low battery streaming when charge is at 25%
        /// </summary>
        public bool ForceLowBatteryStreamingThreshold { get; }

        /// <summary>
        /// Layout: length byte 2, an inhibit byte with bit 0 for NVM update and bit 1 for health
        /// check, then a control byte with bit 0 for the low-battery threshold. Example: all three
        /// set gives 02 03 01.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool inhibitNvmUpdate, bool inhibitNvmHealthCheck, bool forceLowBatteryStreamingThreshold)
        {
            var bytes = new List<byte>();
            var LengthA = (byte)2;
            {
                bytes.Add(LengthA);
            }
            byte InhibitResetFlagsA = 0;
            if (inhibitNvmUpdate)
            {
                InhibitResetFlagsA |= 0b_01;
            }
            if (inhibitNvmHealthCheck)
            {
                InhibitResetFlagsA |= 0b_10;
            }
            {
                bytes.Add(InhibitResetFlagsA);
            }
            byte Control0xFF00FlagsA = 0;
            if (forceLowBatteryStreamingThreshold)
            {
                Control0xFF00FlagsA |= 0b_01;
            }
            {
                bytes.Add(Control0xFF00FlagsA);
            }
            // Three bytes are always present by this point, so padding never happens.
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Missing flag bytes decode as false rather than throwing, so a reply of just a zero
        /// length byte yields all flags false.
        /// </summary>
        public static (byte Length, bool InhibitNvmUpdate, bool InhibitNvmHealthCheck, bool ForceLowBatteryStreamingThreshold) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for SysGetControlFlagsV1a");
            }

            var LengthA = bytes.Array[bytes.Offset];
            // The declared length must fit in the buffer; declaring more bytes than were received
            // throws.
            if (bytes.Count < LengthA + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for SysGetControlFlagsV1a");
            }
            // The checks test bytes present in the buffer, not the declared length, so bytes after
            // a short declared length can still set flags.
            var InhibitNvmUpdateA = (bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0b_01) != 0);
            var InhibitNvmHealthCheckA = (bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0b_10) != 0);
            var ForceLowBatteryStreamingThresholdA = (bytes.Count >= 3) && ((bytes.Array[bytes.Offset + 2] & 0b_01) != 0);

            // At least the length byte is consumed; anything past the declared length is returned
            // to the caller.
            remainingBytes = bytes.Count > Math.Max(1, LengthA + 1) ? bytes.Skip(Math.Max(1, LengthA + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (LengthA, InhibitNvmUpdateA, InhibitNvmHealthCheckA, ForceLowBatteryStreamingThresholdA);
        }

        public override string ToString()
        {
            var sb = new StringBuilder("SysGetControlFlagsV1aResponse(");
            sb.Append($"Length: {Length}");
            sb.Append($", InhibitNvmUpdate: {InhibitNvmUpdate}");
            sb.Append($", InhibitNvmHealthCheck: {InhibitNvmHealthCheck}");
            sb.Append($", ForceLowBatteryStreamingThreshold: {ForceLowBatteryStreamingThreshold}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

    }
}

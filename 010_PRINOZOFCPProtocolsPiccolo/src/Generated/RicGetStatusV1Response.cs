/*
 * Decodes the RIC status reply: a length byte followed by one flags byte. The low five bits of
 * that byte, from mask 1 up to mask 16, carry Ready, NvmError, RicDetected, OpticalSensorError and
 * TemperatureSensorError, in that order. The constructor parses with FromBytes, keeps the consumed
 * bytes as its raw form, and passes the unread tail back through remainingBytes. ToBytes writes
 * the same two-byte layout from five booleans, so its output parses back to the same flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols;
#pragma warning disable 618

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RicGetStatusV1Response : IRicGetStatusV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public RicGetStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // Only the span this reply consumed is kept: from the start of rawBytes up to the
            // offset where remainingBytes begins. For example, four incoming bytes with a length
            // byte of 1 keep the first two. With no tail, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset-rawBytes.Offset) : rawBytes;
            Ready = decoded.Ready;
            NvmError = decoded.NvmError;
            RicDetected = decoded.RicDetected;
            OpticalSensorError = decoded.OpticalSensorError;
            TemperatureSensorError = decoded.TemperatureSensorError;
        }

        public byte Length { get; }
        public bool Ready { get; }
        public bool NvmError { get; }
        public bool RicDetected { get; }
        public bool OpticalSensorError { get; }
        public bool TemperatureSensorError { get; }

        /// <summary>
        /// Builds [1, flags]. For example, ready and ricDetected set with the rest clear gives
        /// flags 1|4 = 5, so the output is [1, 5].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool nvmError, bool ricDetected, bool opticalSensorError, bool temperatureSensorError)
        {
            var bytes = new List<byte>();
            var Length = (byte)1;
            bytes.Add(Length);
            byte helperToBytesByte2 = 0;
            if (ready)
                helperToBytesByte2 = (byte)(helperToBytesByte2 | 1);
            if (nvmError)
                helperToBytesByte2 = (byte)(helperToBytesByte2 | 2);
            if (ricDetected)
                helperToBytesByte2 = (byte)(helperToBytesByte2 | 4);
            if (opticalSensorError)
                helperToBytesByte2 = (byte)(helperToBytesByte2 | 8);
            if (temperatureSensorError)
                helperToBytesByte2 = (byte)(helperToBytesByte2 | 16);
            bytes.Add(helperToBytesByte2);
            if (bytes.Count < 1)
                bytes.AddRange(new byte[1 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Throws if the segment is empty or shorter than Length+1. Otherwise no field can fail to
        /// decode.
        /// </summary>
        public static (byte Length, bool Ready, bool NvmError, bool RicDetected, bool OpticalSensorError, bool TemperatureSensorError) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RicGetStatusV1");
            var Length = bytes.Array[bytes.Offset];
            if ((bytes.Count) < (Length + 1))
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RicGetStatusV1");
            bool helperFromBytesbool1 = false;
            // Every flag is read from the second byte whenever that byte exists, whatever the
            // length byte says. A segment holding only a length byte of 0 yields all five flags
            // false.
            if ((bytes.Count >= 2))
                helperFromBytesbool1 = (bytes.Array[bytes.Offset + 1] & 1)!=0;
            bool helperFromBytesbool2 = false;
            if ((bytes.Count >= 2))
                helperFromBytesbool2 = (bytes.Array[bytes.Offset + 1] & 2)!=0;
            bool helperFromBytesbool3 = false;
            if ((bytes.Count >= 2))
                helperFromBytesbool3 = (bytes.Array[bytes.Offset + 1] & 4)!=0;
            bool helperFromBytesbool4 = false;
            if ((bytes.Count >= 2))
                helperFromBytesbool4 = (bytes.Array[bytes.Offset + 1] & 8)!=0;
            bool helperFromBytesbool5 = false;
            if ((bytes.Count >= 2))
                helperFromBytesbool5 = (bytes.Array[bytes.Offset + 1] & 16)!=0;
            // Bytes after the first Length+1 are returned. With a length byte of 1 and four
            // incoming bytes, the last two come back as remainingBytes.
            remainingBytes = bytes.Count > Math.Max(1, Length+1) ? bytes.Skip(Math.Max(1, Length+1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (Length, helperFromBytesbool1, helperFromBytesbool2, helperFromBytesbool3, helperFromBytesbool4, helperFromBytesbool5);
        }

        public override string ToString()
        {
            var description = new StringBuilder("RicGetStatusV1Response(");
            description.Append($"Length: {Length}");
            description.Append($", Ready: {Ready}");
            description.Append($", NvmError: {NvmError}");
            description.Append($", RicDetected: {RicDetected}");
            description.Append($", OpticalSensorError: {OpticalSensorError}");
            description.Append($", TemperatureSensorError: {TemperatureSensorError}");
            // Uses the trimmed _rawBytes, so bytes belonging to whatever follows this reply are
            // not shown.
            description.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            description.Append(")");
            return description.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}

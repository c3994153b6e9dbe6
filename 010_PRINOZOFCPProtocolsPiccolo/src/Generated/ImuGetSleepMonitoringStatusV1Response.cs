/*
 * Decodes and encodes a three-byte reply made of a length byte, a return-code byte, and a flag
 * byte. In the flag byte, bit 0 reports whether sleep monitoring is on and bit 1 reports whether
 * it was switched off by activity. The constructor runs FromBytes on the incoming segment and
 * keeps only the consumed bytes for GetBytes and ToString. Any trailing bytes go back through
 * remainingBytes, so a caller can keep parsing the same buffer. ToBytes builds the same layout
 * from plain values, with the length byte fixed at 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// ImuGetSleepMonitoringStatusV1
    /// </summary>
    internal class ImuGetSleepMonitoringStatusV1Response : IImuGetSleepMonitoringStatusV1Response
    {
        /// <summary>
        /// Holds only the bytes this reply consumed; when nothing trails the reply it is the whole
        /// input segment.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        public ImuGetSleepMonitoringStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // When bytes trail, the consumed count is the remainder's offset minus the input's
            // offset. For example, an 8-byte segment at offset 10 with a 5-byte remainder at
            // offset 13 keeps 3 bytes starting at 10.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            ReturnCode = tuple.Item2;
            SleepMonitoringOn = tuple.Item3;
            OffDueToActivity = tuple.Item4;
        }

        ///<summary>
        /// Length: The total length of the response message in bytes.
        ///</summary>
        public byte Length { get; }

        ///<summary>
        /// ReturnCode: Return code of the response - indicates whether the command was executed with SUCCESS or FAILURE
        ///</summary>
        public DevReturnCodes ReturnCode { get; }

        ///<summary>
        /// SleepMonitoringOn: Indicates whether sleep monitoring is enabled or not.
        ///</summary>
        public bool SleepMonitoringOn { get; }

        ///<summary>
        /// OffDueToActivity: Indicates whether the sleep monitoring was disabled due to detected activity. Only valid when SleepMonitoringOn is false.
        ///</summary>
        public bool OffDueToActivity { get; }

        public static IReadOnlyList<byte> ToBytes(DevReturnCodes returnCode, bool sleepMonitoringOn, bool offDueToActivity)
        {
            var result = new List<byte>();
            byte length = 2;
            result.Add(length);
            // The return code is cast to int and written as a single byte right after the length
            // byte.
            result.AddRange(((int)returnCode).ToBigEndianBytes(1));
            // Both flags share one byte: only sleepMonitoringOn gives 0x01, only offDueToActivity
            // gives 0x02, and both give 0x03.
            byte byte2 = 0;
            if (sleepMonitoringOn)
                byte2 |= (1);
            if (offDueToActivity)
                byte2 |= (2);
            result.Add(byte2);
            if (result.Count < 3)
                result.AddRange(new byte[3 - result.Count]);
            return result;
        }
        public static ValueTuple<byte, DevReturnCodes, bool, bool> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Three bytes are required before anything is read, so shorter input throws before the
            // length byte is even examined.
            if (bytes.Count < 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for ImuGetSleepMonitoringStatusV1");
            var length = bytes.Array[bytes.Offset + 0];
            
            // The length byte counts the bytes after itself and must be at least 2. Length 2 needs
            // at least 3 bytes in the segment, and length 5 needs at least 6.
            if (length < 2 || bytes.Count < (length + 1))
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for ImuGetSleepMonitoringStatusV1");
            DevReturnCodes returnCode = (DevReturnCodes)((bytes.Count >= 2) ? bytes.Array[bytes.Offset + 1] : 0);
            bool sleepMonitoringOn = bytes.Count >= 3 && ((bytes.Array[bytes.Offset + 2] & (1)) != 0);
            bool offDueToActivity = bytes.Count >= 3 && ((bytes.Array[bytes.Offset + 2] & (2)) != 0);
            // Consumes the larger of 3 and length+1 bytes. With length 2 and 7 input bytes the
            // last 4 are handed back; with exactly 3 input bytes the empty segment is returned.
            remainingBytes = bytes.Count > Math.Max(3, length + 1) ? bytes.Skip(Math.Max(3, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, returnCode, sleepMonitoringOn, offDueToActivity);
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder("ImuGetSleepMonitoringStatusV1Response(");
            builder.Append($"Length: {Length}");
            builder.Append($", ReturnCode: {ReturnCode}");
            builder.Append($", SleepMonitoringOn: {SleepMonitoringOn}");
            builder.Append($", OffDueToActivity: {OffDueToActivity}");
            // Dumps only the consumed bytes in hex, not any trailing data.
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() { return _rawBytes; }
    }
}

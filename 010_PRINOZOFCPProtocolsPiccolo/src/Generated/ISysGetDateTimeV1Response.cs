using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    /// <summary>
    /// SysGetDateTime query response interface
    /// </summary>
    public partial interface ISysGetDateTimeV1Response {
        /// <summary>
        /// Count of the bytes after this length byte: a return code, then four bytes of seconds.
        /// </summary>
        byte Length { get; }
    
        /// <summary>
        /// Return code
        /// The result of the query
        /// </summary>
        DevReturnCodes ReturnCode { get; }
    
        /// <summary>
        /// Date and time
        /// start after the possible return code byte
        /// A 4-byte word consisting of the number of seconds since 00:00:00 utc Jan 1, 2000
        /// </summary>
        System.DateTimeOffset? DateTime { get; }
    }

    /// <summary>
    /// SysGetDateTime query response
    /// </summary>
    /// <seealso cref="SysGetDateTimeV1Command"/>
    internal class SysGetDateTimeV1Response : ISysGetDateTimeV1Response {
        /// <summary>
        /// Limited to the consumed bytes, so GetBytes never includes trailing data.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Construct new response instance based on AID response
        /// </summary>
        /// <seealso cref="SysGetDateTimeV1Response"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
        public SysGetDateTimeV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
            var result = FromBytes(rawBytes, out remainingBytes);
            // Trims off trailing bytes by using the offset at which the remainder starts.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = result.length;
            ReturnCode = result.returnCode;
            // Null when the reply was too short to hold seconds, or when it held exactly the
            // epoch.
            DateTime = result.dateTime;
            
        }

        public byte Length { get; }

        /// <summary>
        /// The result of the query
        /// </summary>
        public DevReturnCodes ReturnCode { get; }

        /// <summary>
        /// start after the possible return code byte
        /// A 4-byte word consisting of the number of seconds since 00:00:00 utc Jan 1, 2000
        /// </summary>
        public DateTimeOffset? DateTime { get; }

        /// <summary>
        /// Generate byte Collection of query response parameters
        /// </summary>
        /// <returns>Byte collection representation of this object</returns>
        public static IReadOnlyList<byte> ToBytes(
            DevReturnCodes returnCode, DateTimeOffset? dateTime) {
            var bytes = new List<byte>();

            // Five payload bytes follow: one return-code byte and four bytes of seconds.
            byte length = 5;
            bytes.Add(length);
            bytes.AddRange(((int) returnCode).ToBigEndianBytes(1));
            // A null date is encoded as the epoch, and FromBytes turns the epoch back into null,
            // so null survives a round trip.
            dateTime = dateTime ?? DateTimeElementDefinition.UtcEpoch;
            // Truncates to whole seconds as a big-endian uint. Example: epoch plus 90.7 s is
            // written as 0x0000005A.
            bytes.AddRange(((uint) dateTime.Value.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            // The list already holds six bytes, so this padding never adds anything.
            if (bytes.Count < 2) bytes.AddRange(new byte[2 - bytes.Count]);

            return bytes;
        }

        /// <summary>
        /// Decode query response
        /// </summary>
        public static (byte length, DevReturnCodes returnCode, DateTimeOffset? dateTime) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // At least the length byte and the return-code byte must be present.
            if (bytes.Count < 2)
                throw new ArgumentOutOfRangeException(nameof(bytes),
                         "Data contains less than the minimum number of bytes for SysGetDateTimeV1");
            var length = bytes.Array[bytes.Offset];
            // A length of 0 is rejected because the return code is always expected.
            if (length < 1 || (bytes.Count < (length + 1)))
                throw new ArgumentOutOfRangeException(nameof(bytes),
                         "The aid returned insufficient data for SysGetDateTimeV1");
            DevReturnCodes returnCode = bytes.Count >= 2 ? (DevReturnCodes) bytes.Array[bytes.Offset + 1] : default(DevReturnCodes);
            // The seconds are read by bytes present (six or more), not by the declared length.
            DateTimeOffset? dateTime = bytes.Count < 6 ? default(DateTimeOffset?) : DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(2, true));
            // Zero seconds means no date, so a device clock that sits at the epoch is reported as
            // null.
            if (dateTime == DateTimeElementDefinition.UtcEpoch) dateTime = default(System.DateTimeOffset?);
            // Consumes at least two bytes, even when the declared length is smaller.
            remainingBytes = bytes.Count > Math.Max(2, length + 1)
                                       ? bytes.Skip(Math.Max(2, length + 1))
                                       : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, returnCode, dateTime);
        }
        
        /// <summary>
        /// Create access string representation of object.
        /// </summary>
        /// <returns>string representation of this object</returns>
        public override string ToString() {
            var sbResponse = new StringBuilder(nameof(SysGetDateTimeV1Response));
            sbResponse.Append('(');
            sbResponse.Append($"Length: {Length}");
            sbResponse.Append($", ReturnCode: {ReturnCode}");
            if (DateTime.HasValue) sbResponse.Append($", DateTime: {DateTime}");
            sbResponse.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sbResponse.Append(')');
            return sbResponse.ToString();
        }
        
        /// <summary>
        /// Return bytes from which this response instance was created
        /// </summary>
        /// <seealso cref="SysGetDateTimeV1Response"/>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols;

    /// <summary>
    /// Client Device to Track
    /// </summary>
    internal class RfSetClientDeviceToTrackV1SuccessResponse : IRfSetClientDeviceToTrackV1SuccessResponse
    {
        /// <summary>
        /// Create the base response for RfSetClientDeviceToTrackV1 from a successful response with the raw bytes
        /// </summary>
        /// <param name="rawBytes">bytes to parse from the response to construct the response from</param>
        /// <param name="remainingBytes">The remaining unused bytes if any</param>
        public RfSetClientDeviceToTrackV1SuccessResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            uint result = RfSetClientDeviceToTrackV1SuccessResponse.FromBytes(rawBytes, out remainingBytes);
            // This trims the raw view to the consumed frame whenever bytes remain.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            this.Id = result;
            
            // The bounds are the full uint range, so this check cannot fail.
            this.Id.ThrowIfOutOfBounds(nameof(this.Id), uint.MinValue, uint.MaxValue);
        }
        
        private readonly ArraySegment<byte> _rawBytes;

        /// <inheritdoc />
        public byte Length { get; }
        /// <inheritdoc />
        public static DevReturnCodes ReturnCode { get; }
        /// <summary>
        /// Id of the client device
        /// </summary>
        public uint Id { get; }

        /// <summary>
        /// Converts the raw bytes into a response
        /// </summary>
        /// <param name="id">Id of the client device</param>
        /// <returns>The bytes used to make the response</returns>
        public static IReadOnlyList<byte> ToBytes(uint id)
        {
            List<byte> result = new List<byte>();

            // Every object MUST have a byte count
            byte length = 5;
            // The value 5 counts the return code byte plus the 4-byte id.
            result.Add(length);
            
            byte[] returnCodeBytes = ((int) RfSetClientDeviceToTrackV1SuccessResponse.ReturnCode).ToBigEndianBytes(1);
            result.AddRange(returnCodeBytes);
            
            byte[] idBytes = id.ToBigEndianBytes(4);
            result.AddRange(idBytes);
            
            // Ensure the payload is at least 6 bytes
            if (result.Count < 6)
            {
                result.AddRange(new byte[6 - result.Count]);
            }
            
            return result;
        }

        /// <summary>
        /// Converts the raw bytes into a response
        /// </summary>
        /// <param name="bytes">The raw bytes</param>
        /// <param name="remainingBytes">The left over bytes after converting this object</param>
        /// <returns>The response object</returns>
        public static uint FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfSetClientDeviceToTrackV1");
            }

            byte length = bytes.Array[bytes.Offset];

            // The length must cover at least the return code and the id, and the buffer must hold
            // length + 1 bytes.
            if (length < 5 || bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfSetClientDeviceToTrackV1");
            }

            if (bytes.Array[bytes.Offset + 1] != (int) DevReturnCodes.Success)
            {
                throw new PiccoloProtocolCommandException("Unexpected returnCode value");
            }
            
            // The fallback to 0 is never taken, because fewer than 6 bytes threw above.
            uint id = bytes.Count < 6 ? 0U : bytes.GetUInt32(2, true);
            
            // Determine if there are remaining bytes to be read:
            remainingBytes = bytes.Count > Math.Max(6, length + 1) ? bytes.Skip(Math.Max(6, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            
            return id;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            StringBuilder result = new StringBuilder($"{nameof(RfSetClientDeviceToTrackV1SuccessResponse)}(");

            result.Append($"Length: {this.Length}");
            result.Append($", ReturnCode: {ReturnCode}");
            result.Append($", Id: {this.Id}");
            result.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString()}");

            result.Append(")");
            
            return result.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}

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
    internal class RfSetClientDeviceToTrackV1FailedResponse : IRfSetClientDeviceToTrackV1FailedResponse
    {
        /// <summary>
        /// Create the base response for RfSetClientDeviceToTrackV1 from a failed response with the raw bytes
        /// </summary>
        /// <param name="rawBytes">bytes to parse from the response to construct the response from</param>
        /// <param name="remainingBytes">The remaining unused bytes if any</param>
        public RfSetClientDeviceToTrackV1FailedResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            RfSetClientDeviceToTrackV1FailedResponse.FromBytes(rawBytes, out remainingBytes);
            // This keeps only the bytes up to the start of the remainder, which is the consumed
            // frame.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        }
        
        private readonly ArraySegment<byte> _rawBytes;

        /// <inheritdoc />
        public byte Length { get; }
        /// <inheritdoc />
        public static DevReturnCodes ReturnCode { get; } = DevReturnCodes.Failed;

        /// <summary>
        /// Converts the raw bytes into a response
        /// </summary>
        /// <returns>The bytes used to make the response</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            List<byte> result = new List<byte>();

            // Every object MUST have a byte count
            byte length = 1;
            // The value 1 counts only the return code byte that follows.
            result.Add(length);
            
            byte[] returnCodeBytes = ((int) RfSetClientDeviceToTrackV1FailedResponse.ReturnCode).ToBigEndianBytes(1);
            result.AddRange(returnCodeBytes);
            
            // Ensure the payload is at least 2 bytes
            if (result.Count < 2)
            {
                result.AddRange(new byte[2 - result.Count]);
            }
            
            return result;
        }

        /// <summary>
        /// Converts the raw bytes into a response
        /// </summary>
        /// <param name="bytes">The raw bytes</param>
        /// <param name="remainingBytes">The left over bytes after converting this object</param>
        /// <returns>The response object</returns>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfSetClientDeviceToTrackV1");
            }

            byte length = bytes.Array[bytes.Offset];

            // The length byte may exceed 1, so a Failed reply may carry extra bytes. They are
            // consumed here, not returned.
            if (length < 1 || bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfSetClientDeviceToTrackV1");
            }

            // This guards against building a Failed response from a reply with another return
            // code.
            if (bytes.Array[bytes.Offset + 1] != (int) DevReturnCodes.Failed)
            {
                throw new PiccoloProtocolCommandException("Unexpected returnCode value");
            }
            
            // Determine if there are remaining bytes to be read:
            remainingBytes = bytes.Count > Math.Max(2, length + 1) ? bytes.Skip(Math.Max(2, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            StringBuilder result = new StringBuilder($"{nameof(RfSetClientDeviceToTrackV1FailedResponse)}(");

            result.Append($"Length: {this.Length}");
            result.Append($", ReturnCode: {ReturnCode}");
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

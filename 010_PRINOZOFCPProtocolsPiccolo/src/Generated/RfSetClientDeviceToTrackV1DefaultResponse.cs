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
    internal class RfSetClientDeviceToTrackV1DefaultResponse : IRfSetClientDeviceToTrackV1DefaultResponse
    {
        /// <summary>
        /// Create the base response for RfSetClientDeviceToTrackV1 from default bytes with the raw bytes
        /// </summary>
        /// <param name="rawBytes">bytes to parse from the response to construct the response from</param>
        /// <param name="remainingBytes">The remaining unused bytes if any</param>
        public RfSetClientDeviceToTrackV1DefaultResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte Length, DevReturnCodes ReturnCode, uint Id) result = RfSetClientDeviceToTrackV1DefaultResponse.FromBytes(rawBytes, out remainingBytes);
            // Raw bytes are cut to this response's own extent when bytes are left over, so
            // GetBytes does not include the trailing data.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            // Length is never assigned, so it stays 0.
            this.ReturnCode = result.ReturnCode;
            this.Id = result.Id;
            
            // The bounds are the full uint range, so this check cannot fail.
            this.Id.ThrowIfOutOfBounds(nameof(this.Id), uint.MinValue, uint.MaxValue);
        }
        
        private readonly ArraySegment<byte> _rawBytes;

        /// <inheritdoc />
        public byte Length { get; }
        /// <inheritdoc />
        public DevReturnCodes ReturnCode { get; }
        /// <summary>
        /// Id of the client device
        /// </summary>
        public uint Id { get; }

        /// <summary>
        /// Converts the raw bytes into a response
        /// </summary>
        /// <param name="returnCode">The return code of the response</param>
        /// <param name="id">Id of the client device</param>
        /// <returns>The bytes used to make the response</returns>
        public static IReadOnlyList<byte> ToBytes(DevReturnCodes returnCode, uint id)
        {
            List<byte> result = new List<byte>();

            // Every object MUST have a byte count
            byte length = 5;
            // The value 5 counts the bytes after the length byte: one return code byte plus a
            // 4-byte id.
            result.Add(length);
            
            // Only the low byte of the return code is written.
            byte[] returnCodeBytes = ((int) returnCode).ToBigEndianBytes(1);
            result.AddRange(returnCodeBytes);
            
            byte[] idBytes = id.ToBigEndianBytes(4);
            result.AddRange(idBytes);
            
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
        public static (byte Length, DevReturnCodes ReturnCode, uint Id) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfSetClientDeviceToTrackV1");
            }

            byte length = bytes.Array[bytes.Offset];

            // The length byte excludes itself, so a full frame takes length + 1 bytes. A length of
            // 0 is rejected.
            if (length < 1 || bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfSetClientDeviceToTrackV1");
            }
            
            // The Count check always passes here, because fewer than 2 bytes were rejected above.
            DevReturnCodes returnCode = (DevReturnCodes)(bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] : 0);
            
            // The id is big-endian at offset 2. With fewer than 6 bytes it falls back to 0 instead
            // of throwing.
            uint id = bytes.Count < 6 ? 0U : bytes.GetUInt32(2, true);
            
            // Determine if there are remaining bytes to be read:
            remainingBytes = bytes.Count > Math.Max(2, length + 1) ? bytes.Skip(Math.Max(2, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            
            return (length, returnCode, id);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            StringBuilder result = new StringBuilder($"{nameof(RfSetClientDeviceToTrackV1DefaultResponse)}(");

            result.Append($"Length: {this.Length}");
            result.Append($", ReturnCode: {this.ReturnCode}");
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

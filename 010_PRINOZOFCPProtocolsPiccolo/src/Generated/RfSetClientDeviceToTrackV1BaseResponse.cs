/*
 * Decodes the reply to the set-client-device-to-track command into one object that can later be
 * viewed as its success, failed or default form. The constructor runs the static FromBytes, which
 * chooses a variant from the return code at byte index 1 and the byte count. That variant's own
 * FromBytes validates the bytes and reports the leftovers. The constructor then keeps only the
 * consumed slice in _rawBytes. The To*Response methods and ToString re-parse that slice on each
 * call, returning null when it does not fit the asked-for variant.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols;

    /// <summary>
    /// Client Device to Track
    /// </summary>
    internal class RfSetClientDeviceToTrackV1BaseResponse : IRfSetClientDeviceToTrackV1BaseResponse
    {
        /// <summary>
        /// Create the base response from bytes with the raw bytes
        /// </summary>
        /// <param name="rawBytes">bytes to parse from the response to construct the response from</param>
        /// <param name="remainingBytes">The remaining unused bytes if any</param>
        public RfSetClientDeviceToTrackV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte Length, DevReturnCodes ReturnCode, IReadOnlyList<byte> ResponseBytes) result = RfSetClientDeviceToTrackV1BaseResponse.FromBytes(rawBytes, out remainingBytes);
            // When leftovers exist, the slice ends where they begin, so later re-parsing sees only
            // this response; e.g. 8 input bytes holding a success reply with length byte 5 leave 2
            // leftovers at offset+6, giving a 6-byte _rawBytes.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            this.Length = result.Length;
            this.ReturnCode = result.ReturnCode;
            this.ResponseBytes = result.ResponseBytes;
        }
        
        /// <summary>
        /// Shares the caller's underlying array rather than holding a copy, so it is only as stable
        /// as that array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <inheritdoc />
        public byte Length { get; }
        /// <inheritdoc />
        public DevReturnCodes ReturnCode { get; }
        /// <inheritdoc />
        public IReadOnlyList<byte> ResponseBytes { get; }

        /// <inheritdoc />
        public IRfSetClientDeviceToTrackV1DefaultResponse ToDefaultResponse()
        {
            // The default parser throws on fewer than 2 bytes, a length byte of 0, or fewer than
            // length+1 bytes; that failure is logged and turned into null so callers can probe
            // variants.
            try
            {
                return new RfSetClientDeviceToTrackV1DefaultResponse(this._rawBytes, out _);
            }
            catch (Exception)
            {
                ((Logger)Logger.Common()).BindCategory("PiccoloProtocol").Debug($"Could not convert from {nameof(RfSetClientDeviceToTrackV1BaseResponse)} to {nameof(RfSetClientDeviceToTrackV1DefaultResponse)}");
                return null;
            }
        }
        
        /// <inheritdoc />
        public IRfSetClientDeviceToTrackV1FailedResponse ToFailedResponse()
        {
            if (this._rawBytes.Count < 2)
            {
                return null;
            }

            if (this._rawBytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(this._rawBytes), "Data contains less than the minimum number of bytes for RfSetClientDeviceToTrackV1");
            }
            // Byte 0 is the length and byte 1 the return code, so only a Failed code yields this
            // variant.
            if (this._rawBytes.Array[this._rawBytes.Offset + 1] == (int) DevReturnCodes.Failed)
            {
                return new RfSetClientDeviceToTrackV1FailedResponse(this._rawBytes, out _);
            }
            else
            {
                return null;
            }
        }
        
        /// <inheritdoc />
        public IRfSetClientDeviceToTrackV1SuccessResponse ToSuccessResponse()
        {
            if (this._rawBytes.Count < 6)
            {
                return null;
            }

            if (this._rawBytes.Count < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(this._rawBytes), "Data contains less than the minimum number of bytes for RfSetClientDeviceToTrackV1");
            }
            // A Success code with the 6 bytes checked above yields the success variant; any other
            // code yields null.
            if (this._rawBytes.Array[this._rawBytes.Offset + 1] == (int) DevReturnCodes.Success)
            {
                return new RfSetClientDeviceToTrackV1SuccessResponse(this._rawBytes, out _);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// This is a union type which could be constructed from any of a number of different commands which share this same response type 
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            // The given bytes are copied unchanged; no length or return code is added.
            List<byte> result = new List<byte>();

            result.AddRange(responseBytes);
            
            return result;
        }

        /// <summary>
        /// Converts the raw bytes into a base response, either success or fail union
        /// </summary>
        /// <param name="bytes">The raw bytes</param>
        /// <param name="remainingBytes">The left over bytes after converting this object</param>
        /// <returns>The response object</returns>
        public static (byte Length, DevReturnCodes ReturnCode, IReadOnlyList<byte> ResponseBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            bool success = false;
            int? bytesToInclude = default;
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;

            // The success form needs 6 bytes (length, code, 4-byte big-endian id), so a Success
            // code with fewer bytes falls through to the default parser below.
            if (bytes.Count >= 6 && bytes.Array[bytes.Offset + 1] == (int) DevReturnCodes.Success)
            {      
                RfSetClientDeviceToTrackV1SuccessResponse.FromBytes(bytes, out remainingBytes);
                success = true;

                bytesToInclude = 6;
            }
            
            // The success flag stops a second parse once a variant has matched; a Failed reply
            // needs only the length and code bytes.
            if (!success && bytes.Count >= 2 && bytes.Array[bytes.Offset + 1] == (int) DevReturnCodes.Failed)
            {      
                RfSetClientDeviceToTrackV1FailedResponse.FromBytes(bytes, out remainingBytes);
                success = true;

                bytesToInclude = 2;
            }
            
            // Any other return code, or a too-short success reply, goes to the default parser,
            // which throws on malformed input and so aborts construction.
            if (!success)
            {
                // Parse the default response:
                RfSetClientDeviceToTrackV1DefaultResponse.FromBytes(bytes, out remainingBytes);

                bytesToInclude = 2;
            }
            
            // By now the chosen parser has thrown if fewer than 2 bytes were present, so index 0
            // exists.
            byte length = bytes.Array[bytes.Offset];

            if (bytes.Count < length)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfSetClientDeviceToTrackV1");
            }
            
            DevReturnCodes returnCode = (DevReturnCodes)(bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] : 0);
            
            // The stored response covers whichever is larger, the variant minimum or length+1;
            // e.g. a success reply with length 5 keeps max(6, 6) = 6 bytes, while a failed reply
            // with length 3 keeps max(2, 4) = 4.
            byte[] responseBytes = bytes.TakeRange(0, Math.Max(bytesToInclude.Value, (int) length + 1)).ToArray();
            
            return (length, returnCode, responseBytes);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            // Variants are tried in the order success, failed, default, and the first non-null one
            // supplies the text.
            IRfSetClientDeviceToTrackV1SuccessResponse successResponse = this.ToSuccessResponse();
            if (successResponse != null)
            {
                return successResponse.ToString();
            }
            IRfSetClientDeviceToTrackV1FailedResponse failedResponse = this.ToFailedResponse();
            if (failedResponse != null)
            {
                return failedResponse.ToString();
            }
            
            IRfSetClientDeviceToTrackV1DefaultResponse defaultResponse = this.ToDefaultResponse();
            if (defaultResponse != null)
            {
                return defaultResponse.ToString();
            }
            
            if (result.Length == 0)
            {
                // Reached only when none of the three variants can be built from _rawBytes, so the
                // decoded fields are printed instead.
                result.Append($"{nameof(RfSetClientDeviceToTrackV1BaseResponse)}(");
                result.Append($"Length: {this.Length}");
                result.Append($", ReturnCode: {this.ReturnCode}");
                result.Append($", ResponseBytes: [{this.ResponseBytes.Count}] {this.ResponseBytes.ToHexString()}");
                
            }
            
            return result.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the trimmed slice, not the leftovers, so the bytes of any following response
            // are excluded.
            return this._rawBytes;
        }
    }
}

/*
 * Decodes the RfGetClientDeviceUidV1 reply before committing to one shape. The constructor runs
 * FromBytes, which picks the success, failed or default parser from the return-code byte at offset
 * 1 and the number of bytes available, and keeps only the bytes that parser consumed. The
 * To*Response methods later rebuild a typed response from that same slice, and each returns null
 * when the slice does not fit its shape. ToString tries them in the order success, failed, default
 * and falls back to printing the raw fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /**
     * Response: {CoreCommonCorewriterCommoniprotocoldevGetClientDeviceUidV1BaseResponse}
     
        ReturnCode==0: SuccessResponse
        ReturnCode==1: FailedResponse
        Otherwise:     DefaultResponse
*/
    /// <summary>Response: CoreCommonCorewriterCommoniprotocoldevGetClientDeviceUidV1BaseResponse. </summary>
    internal class RfGetClientDeviceUidV1BaseResponse : IRfGetClientDeviceUidV1BaseResponse
    {  
        /// <summary>
        /// The slice of the input this response consumed, ending where remainingBytes begins; the
        /// To*Response converters and GetBytes all work from it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;  // non-null

        /// <summary>Initializes a new instance of the RfGetClientDeviceUidV1BaseResponse class.</summary>
        /// <param name="rawBytes">Bytes from which to create the response</param>
        /// <param name="remainingBytes">Remaining bytes after parsing this response</param>  
        public RfGetClientDeviceUidV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {   
            (var Length, var ReturnCode, var ResponseBytes) = 
                FromBytes(rawBytes, out remainingBytes);
            // The sub-parser hands back remainingBytes as a segment of the same array, so the
            // offset difference is the consumed length. For example, 9 input bytes holding a
            // success reply with Length 5 leave 3 remaining bytes, and 6 bytes are kept here. When
            // nothing remains, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            // Length holds the first byte as decoded, so ToString prints the declared length.
            this.Length = Length;
            this.ReturnCode = ReturnCode;
            this.ResponseBytes = ResponseBytes;
        }

        /// <summary>Gets unsigned byte representing length of response.</summary>
        public byte Length { get; }

        /// <summary>Gets DevReturnCodes returned by AID</summary>
        public DevReturnCodes ReturnCode { get; }

        /// <summary>Gets the bytes returned by the AID</summary>
        public IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>Converts to a default response</summary>
        /// <returns>The converted response or null</returns>
        public IRfGetClientDeviceUidV1DefaultResponse ToDefaultResponse()
        {
            // The default parser only needs 2 bytes and a Length the data can cover, so there is
            // no pre-check here. Instead, any parse exception is logged at debug level and turned
            // into null.
            try
            {
                ArraySegment<byte> remainingBytes;
                return new RfGetClientDeviceUidV1DefaultResponse(_rawBytes, out remainingBytes);
            }
            catch (Exception)
            {
                Logger.Common().BindCategory("PiccoloProtocol").Debug("Could not convert from RfGetClientDeviceUidV1BaseResponse to RfGetClientDeviceUidV1DefaultResponse");
                return null;
            }
        }

        /// <summary>Converts to a failed response</summary>
        /// <returns>The converted response or null</returns>
        public IRfGetClientDeviceUidV1FailedResponse ToFailedResponse()
        {
            // A failed reply needs at least the length byte and the return-code byte.
            if (_rawBytes.Count < 2)
            {
                return null;
            }

            // Return code 1 at offset 1 selects the failed shape, which is the same test FromBytes
            // uses.
            if (((byte[])_rawBytes.Array)[_rawBytes.Offset + 1] == 1)
            {
                ArraySegment<byte> remainingBytes;
                return new RfGetClientDeviceUidV1FailedResponse(_rawBytes, out remainingBytes);
            }

            return null;
        }

        /// <summary>Converts to a success response</summary>
        /// <returns>The converted response or null</returns>
        public IRfGetClientDeviceUidV1SuccessResponse ToSuccessResponse()
        {
            // A success reply needs the length byte, the return code and a 4-byte Id.
            if (_rawBytes.Count < 6)
            {
                return null;
            }

            // Return code 0 selects the success shape. If the base object was built through the
            // success branch, this slice has already passed the same success parse.
            if (((byte[])_rawBytes.Array)[_rawBytes.Offset + 1] == 0)
            {
                ArraySegment<byte> remainingBytes;
                return new RfGetClientDeviceUidV1SuccessResponse(_rawBytes, out remainingBytes);
            }

            return null;
        }

          /// <summary>
          /// Copies the given bytes into a new list unchanged; no length byte or return-code byte
          /// is added.
          /// </summary>
          public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {  
            var bytes = new List<byte>();    
            bytes.AddRange(responseBytes);
            return bytes;
        }

        /// <summary>Creates response from bytes.</summary>
        /// <param name="bytes">bytes for creating response</param>
        /// <param name="remainingBytes">bytes who not being processed</param>
        /// <returns>Length, ReturnCode, responseBytes</returns>
        public static (byte Length, DevReturnCodes ReturnCode, IReadOnlyList<byte> ResponseBytes)
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {      
            // Each branch overwrites this with the bytes its sub-parser did not consume.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var claimed = false;
            int? expectedLength = default(int?);
            
            // Branches are tried in the order success, failed, default, and claimed stops later
            // branches. The sub-parser's decoded values are discarded here; only its checks, which
            // throw on a short or mismatched reply, and its remainingBytes matter. expectedLength
            // records the minimum size of the chosen shape.
            if ( bytes.Count >= 6                         && ( bytes.Array[bytes.Offset + 1] == 0                            ) )
            {
                RfGetClientDeviceUidV1SuccessResponse.FromBytes(bytes, out remainingBytes);
                claimed = true;
 
                expectedLength = 6;
            }

            if (!claimed &&   bytes.Count >= 2  && ( bytes.Array[bytes.Offset + 1] == 1                          ) )
            {
                RfGetClientDeviceUidV1FailedResponse.FromBytes(bytes, out remainingBytes);
                claimed = true;
 
                expectedLength = 2;
            }


            // Any other return code, or a success code with fewer than 6 bytes, goes to the
            // default parser. That parser throws on fewer than 2 bytes or on a Length the data
            // cannot cover.
            if (!claimed)
            {
                RfGetClientDeviceUidV1DefaultResponse.FromBytes(bytes, out remainingBytes);
                expectedLength = 2;
            }
            
var Length = ((byte[])bytes.Array)[bytes.Offset];

            if (bytes.Count < Length)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetClientDeviceUidV1");
            }

 var ReturnCode = (DevReturnCodes) (bytes.Count >= 2  ? ((bytes.Array)[bytes.Offset + 1]) : 0)   ;

 // ResponseBytes starts at offset 0 and is sized by the larger of the shape minimum and Length +
 // 1. For example, a failed reply with Length 1 gives max(2, 2) = 2 bytes, and a default reply
 // with Length 9 gives 10.
 var ResponseBytes = bytes.TakeRange(0, Math.Max(expectedLength.Value, Length + 1)).ToArray();


            return (Length, ReturnCode, ResponseBytes);
        }   

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        { 
            var sb = new StringBuilder();  

            // Converters are tried from the most specific shape to the least, and the first
            // non-null one supplies the text.
            var success = ToSuccessResponse();
            if (success != null)
            {
                return success.ToString();
            }
    
            var failed = ToFailedResponse();
            if (failed != null)
            {
                return failed.ToString();
            }

            var defaultResp = ToDefaultResponse();
            if (defaultResp != null)
            {
                return defaultResp.ToString();
            }
    
            
            // This is reached only when every converter returned null, which for the default
            // converter means its parse threw.
            if (sb.Length == 0)
            {
                sb.Append("RfGetClientDeviceUidV1BaseResponse(");
                sb.Append($"Length: {Length}");
                sb.Append($", ReturnCode: {ReturnCode}");
                sb.Append($", ResponseBytes: [{ResponseBytes.Count}] { ResponseBytes.ToHexString(" ") }" );
            }

            return sb.ToString();
        }


        /// <summary>
        /// Returns the consumed slice itself as a read-only list, not a copy of the bytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}

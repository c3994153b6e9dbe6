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
     * Response: {CoreCommonCorewriterSpecificationserviceprotocoldevFailedResponse}
     

        method |Type |Byte Offset |Byte Length |Data Index (of ResponseBytes) |Conditions  |Description                                                                                                                                                                        |
        -------|-----|------------|------------|-------------------------------|------------|-----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------|
        |      |     |            |     Length |                              0|            |                                                                                                                                                                                   |
        |      |     |            |          1|                              1|ReturnCode==1|ReturnCode                                                                                                                                                                        |
*/
    /// <summary>Response: CoreCommonCorewriterSpecificationserviceprotocoldevFailedResponse. </summary>
    internal class RfGetClientDeviceUidV1FailedResponse : IRfGetClientDeviceUidV1FailedResponse
    {   
           /// <summary>
           /// The Failed shape always has code 1, so the value is static and the same for every
           /// instance.
           /// </summary>
           public static DevReturnCodes ReturnCode { get; } = DevReturnCodes.Failed;
        
     /// <summary>Gets unsigned byte representing length of response.</summary>   
        public byte Length { get; }
        /// <summary>
        /// Covers only the bytes this reply consumed.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;  // non-null

        /// <summary>Initializes a new instance of the RfGetClientDeviceUidV1FailedResponse class.</summary>
        /// <param name="rawBytes">Bytes from which to create the response</param>
        /// <param name="remainingBytes">Remaining bytes after parsing this response</param>  
        public RfGetClientDeviceUidV1FailedResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {   
            // Used only to validate and find the remainder. Nothing it parses is stored, and
            // Length stays 0.
            FromBytes(rawBytes, out remainingBytes);
            // Trims to the consumed prefix when bytes follow. Otherwise the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;
        }


        /// <summary>Creates response in byte form for sending response.</summary>
        /// <returns>bytes for creating response</returns>           
        public static IReadOnlyList<byte> ToBytes()
        {  
            var bytes = new List<byte>();
            
            // 1 counts only the return code byte.
            byte length = 1;
 bytes.Add(length);

 // Writes the fixed Failed code 1 as one byte.
 bytes.AddRange(1.ToBigEndianBytes(1));


 // The list already has 2 bytes, so no padding is added.
 if ( bytes.Count < 2 )
{
    bytes.AddRange(new byte[2 - bytes.Count]);
}

            return bytes;
        }

        /// <summary>Creates response from bytes.</summary>
        /// <param name="bytes">bytes for creating response</param>
        /// <param name="remainingBytes">bytes who not being processed</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {      
    
            // The length and return code bytes are both required.
            if (bytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetClientDeviceUidV1");
            }

 var Length = ((byte[])bytes.Array)[bytes.Offset];

            // Rejects a length of 0 and any declared length the buffer cannot hold. For example,
            // length 3 needs 4 bytes.
            if (Length < 1 || bytes.Count < Length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetClientDeviceUidV1");
            }
var ReturnCode = ((byte[])bytes.Array)[bytes.Offset + 1];

// Anything but 1 is rejected, so a caller must select this shape by the code beforehand.
if (ReturnCode != 1)
{
    throw new PiccoloProtocolCommandException("Unexpected returnCode value");
}

// At least 2 bytes are consumed. Extra declared bytes past the code are skipped with the reply.
if (bytes.Count > Math.Max(2, Length+1))
{
    remainingBytes = bytes.Skip(Math.Max(2, Length+1));
}
else
{
    remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
}

        }   

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("RfGetClientDeviceUidV1FailedResponse(");
      
            sb.Append($"Length: {Length}");
     
     // Prints the static Failed code, not the byte that was read.
     sb.Append($", ReturnCode: {ReturnCode}");     
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] { _rawBytes.ToHexString(" ") }" );
            sb.Append(")");
            return sb.ToString();
        }


        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}

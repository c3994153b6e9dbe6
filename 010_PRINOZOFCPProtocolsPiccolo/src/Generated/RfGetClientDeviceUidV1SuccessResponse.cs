/*
 * Parses and builds the success reply for RfGetClientDeviceUidV1: a length byte of at least 5, a
 * return code that must be 0, and a 4-byte Id at offsets 2 to 5. The constructor runs FromBytes,
 * which throws on short data or a nonzero return code, then keeps the consumed slice and the Id.
 * ToBytes produces the same 6-byte layout, and the base response calls FromBytes to test for this
 * shape.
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
     * Response: {CoreCommonCorewriterAidNetworkSuccessResponse}
     

        method |Type |Byte Offset |Byte Length |Data Index (of ResponseBytes) |Conditions  |Description                                                                                                                                                                        |
        -------|-----|------------|------------|-------------------------------|------------|-----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------|
        |      |     |            |     Length |                              0|            |                                                                                                                                                                                   |
        |      |     |            |          1|                              1|ReturnCode==0|ReturnCode                                                                                                                                                                        |
        |      |     |            |          4|                              2|            |Id (uint32)                                                                                                                                                                        |
*/
    /// <summary>Response: CoreCommonCorewriterAidNetworkSuccessResponse. </summary>
    internal class RfGetClientDeviceUidV1SuccessResponse : IRfGetClientDeviceUidV1SuccessResponse
    {   
           public static DevReturnCodes ReturnCode { get; }
        
     /// <summary>Gets unsigned byte representing length of response.</summary>   
        public byte Length { get; }
        /// <summary>
        /// The consumed slice, at least 6 bytes long and at least Length + 1.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;  // non-null

        /// <summary>Initializes a new instance of the RfGetClientDeviceUidV1SuccessResponse class.</summary>
        /// <param name="rawBytes">Bytes from which to create the response</param>
        /// <param name="remainingBytes">Remaining bytes after parsing this response</param>  
        public RfGetClientDeviceUidV1SuccessResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {   
            // FromBytes returns only the Id; Length and the return code are checked there but not
            // returned.
            var Id = 
                FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            this.Id = Id;

            // The bounds cover every uint value.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Id, nameof(Id), 0, 4294967295);
        }


        /// <summary>Gets unsigned integer representing id.</summary>   
        public uint Id { get; }
  
        /// <summary>Creates response in byte form for sending response.</summary>
        /// <param name="id">id</param>
        /// <returns>bytes for creating response</returns>       
        public static IReadOnlyList<byte> ToBytes(uint id)
        {  
            var bytes = new List<byte>();
            
            // Length 5 counts the return-code byte and the 4 Id bytes, giving 6 bytes in total;
            // the return code is always written as 0.
            byte length = 5;
 bytes.Add(length);

 bytes.AddRange(0.ToBigEndianBytes(1));

 bytes.AddRange(id.ToBigEndianBytes(4));


 // Pads with zeros up to the 6-byte minimum that FromBytes requires.
 if ( bytes.Count < 6 )
{
    bytes.AddRange(new byte[6 - bytes.Count]);
}

            return bytes;
        }

        /// <summary>Creates response from bytes.</summary>
        /// <param name="bytes">bytes for creating response</param>
        /// <param name="remainingBytes">bytes who not being processed</param>
        /// <returns>id</returns>
        public static uint FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {      
    
            // Six bytes is the minimum: the length byte, the return code and the 4-byte Id.
            if (bytes.Count < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetClientDeviceUidV1");
            }

 var Length = ((byte[])bytes.Array)[bytes.Offset];

            // A Length below 5 cannot hold the return code and Id. A Length larger than the data
            // supplies also throws, for example Length 7 with only 6 bytes.
            if (Length < 5 || bytes.Count < Length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetClientDeviceUidV1");
            }
var ReturnCode = ((byte[])bytes.Array)[bytes.Offset + 1];

// Any return code other than 0 is rejected with PiccoloProtocolCommandException, unlike the length
// checks above, which throw ArgumentOutOfRangeException.
if (ReturnCode != 0)
{
    throw new PiccoloProtocolCommandException("Unexpected returnCode value");
}

 // Reads the Id from offsets 2 to 5 via GetUInt32(2, true); the count check above guarantees those
 // bytes exist.
 var Id = (uint) (bytes.Count < 6  ? (0) : bytes.GetUInt32(2, true))   ;

// The consumed size is the larger of 6 and Length + 1. For example, Length 7 in 10 bytes consumes
// 8 and leaves 2, and bytes 6 and 7 are consumed without being decoded.
if (bytes.Count > Math.Max(6, Length+1))
{
    remainingBytes = bytes.Skip(Math.Max(6, Length+1));
}
else
{
    remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
}

            return Id;
        }   

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("RfGetClientDeviceUidV1SuccessResponse(");
      
            sb.Append($"Length: {Length}");
     
     sb.Append($", ReturnCode: {ReturnCode}");     

 sb.Append($", Id: {Id}");
 
            // Prints the consumed slice in hex after the decoded Id.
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

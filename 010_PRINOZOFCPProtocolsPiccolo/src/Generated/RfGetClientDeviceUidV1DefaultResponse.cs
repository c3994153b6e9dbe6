/*
 * Parses and builds the catch-all reply for RfGetClientDeviceUidV1: a length byte, a one-byte
 * return code of any value and, when at least 6 bytes are present, a 4-byte Id read from offset 2.
 * The constructor runs FromBytes, keeps the consumed slice and stores ReturnCode and Id. ToBytes
 * writes the same layout from values, and ToString and GetBytes report the stored slice.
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
     * Response: {CoreCommonCorewriterSpecificationserviceprotocoldevDefaultResponse}
     

        method |Type |Byte Offset |Byte Length |Data Index (of ResponseBytes) |Conditions  |Description                                                                                                                                                                        |
        -------|-----|------------|------------|-------------------------------|------------|-----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------|
        |      |     |            |     Length |                              0|            |                                                                                                                                                                                   |
        |      |     |            |          1|                              1|            |ReturnCode                                                                                                                                                                         |
        |      |     |            |          4|                              2|            |Id (uint32)                                                                                                                                                                        |
*/
    /// <summary>Response: CoreCommonCorewriterSpecificationserviceprotocoldevDefaultResponse. </summary>
    internal class RfGetClientDeviceUidV1DefaultResponse : IRfGetClientDeviceUidV1DefaultResponse
    {   
     /// <summary>Gets unsigned byte representing length of response.</summary>   
        public byte Length { get; }
        /// <summary>
        /// The consumed part of the input; its count is at least 2 and at least Length + 1.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;  // non-null

        /// <summary>Initializes a new instance of the RfGetClientDeviceUidV1DefaultResponse class.</summary>
        /// <param name="rawBytes">Bytes from which to create the response</param>
        /// <param name="remainingBytes">Remaining bytes after parsing this response</param>  
        public RfGetClientDeviceUidV1DefaultResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {   
            (var Length, var ReturnCode, var Id) = 
                FromBytes(rawBytes, out remainingBytes);
            // Trims the input to the consumed bytes using the offset of remainingBytes, which
            // shares the input array.
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            this.ReturnCode = ReturnCode;
            this.Id = Id;

            // The bounds span the whole uint range, 0 to 4294967295.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Id, nameof(Id), 0, 4294967295);
        }


    /// <summary>Gets unsigned byte representing return code.</summary>
     public DevReturnCodes ReturnCode { get; } 
           
        /// <summary>Gets unsigned integer representing id.</summary>   
        public uint Id { get; }
  
 
        /// <returns>bytes for creating response</returns>       
        public static IReadOnlyList<byte> ToBytes(DevReturnCodes returnCode, uint id)
        {  
            var bytes = new List<byte>();
            
            // Length 5 counts the bytes that follow it: 1 return-code byte plus 4 Id bytes, so the
            // result is 6 bytes. For example, return code 2 produces 05, 02 and then the four Id
            // bytes written by ToBigEndianBytes(4).
            byte length = 5;
 bytes.Add(length);

 bytes.AddRange(((int)returnCode).ToBigEndianBytes(1));

 bytes.AddRange(id.ToBigEndianBytes(4));


 if ( bytes.Count < 2 )
{
    bytes.AddRange(new byte[2 - bytes.Count]);
}

            return bytes;
        }

        /// <summary>Creates response from bytes.</summary>
        /// <param name="bytes">bytes for creating response</param>
        /// <param name="remainingBytes">bytes who not being processed</param>
        /// <returns>Length, ReturnCode, Id</returns>
        public static (byte Length, DevReturnCodes ReturnCode, uint Id)
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {      
    
            // Two bytes are the minimum: the length byte and the return code.
            if (bytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetClientDeviceUidV1");
            }

 var Length = ((byte[])bytes.Array)[bytes.Offset];

            // Length must be at least 1 to cover the return code, and the data must hold Length +
            // 1 bytes. Length 0 throws, and so does Length 5 with only 4 bytes.
            if (Length < 1 || bytes.Count < Length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetClientDeviceUidV1");
            }
 var ReturnCode = (DevReturnCodes) (bytes.Count >= 2  ? ((bytes.Array)[bytes.Offset + 1]) : 0)   ;

 // A short reply of 2 to 5 bytes has no Id and reports 0; otherwise the Id comes from offsets 2 to
 // 5 via GetUInt32(2, true).
 var Id = (uint) (bytes.Count < 6  ? (0) : bytes.GetUInt32(2, true))   ;

// The consumed size is the larger of 2 and Length + 1. For example, Length 5 in 9 bytes consumes 6
// and leaves 3, while Length 1 in 2 bytes leaves nothing.
if (bytes.Count > Math.Max(2, Length+1))
{
    remainingBytes = bytes.Skip(Math.Max(2, Length+1));
}
else
{
    remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
}

            return (Length, ReturnCode, Id);
        }   

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("RfGetClientDeviceUidV1DefaultResponse(");
      
            sb.Append($"Length: {Length}");
     
     sb.Append($", ReturnCode: {ReturnCode}");     

 sb.Append($", Id: {Id}");
 
            // Prints the whole consumed slice in hex, not only the decoded fields.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] { _rawBytes.ToHexString(" ") }" );
            sb.Append(")");
            return sb.ToString();
        }


        /// <summary>
        /// Returns the consumed slice without copying it.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}

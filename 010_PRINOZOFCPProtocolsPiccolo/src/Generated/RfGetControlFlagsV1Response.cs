/*
 * Parses and builds the RfGetControlFlagsV1 reply: a length byte followed by up to two flag bytes.
 * Bits 0 and 1 of the first flag byte are InhibitWireless and InhibitScatternet, and bit 0 of the
 * second is ForceReset. The constructor runs FromBytes, keeps the consumed slice and stores the
 * three flags. ToBytes packs the same flags into that layout, so its output parses back to the
 * same values, and a flag whose byte is absent decodes as false.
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
     * Response: {CoreCommonCorewriterAidNetworkConfigIprotocolRfControlFlagsSuccessResponse}
     

        method |Type |Byte Offset |Byte Length |Data Index (of ResponseBytes) |Resolution |Conditions  |Description                                                                                                                                                                        |
        -------|-----|------------|------------|-------------------------------|-----------|------------|-----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------|
        |      |     |            |     Length |                              0|           |            |                                                                                                                                                                                   |
        |    0 |byte |           0|          1|                              1|          1|            |                                                                                                                                                                                   |
        |    0 | bool|      0 bits|    bit mask|                              1|           |            |InhibitWireless                                                                                                                                                                    |
        |    1 | bool|      1 bits|    bit mask|                              1|           |            |InhibitScatternet                                                                                                                                                                  |
        |    1 |byte |           1|          1|                              2|          1|            |                                                                                                                                                                                   |
        |    0 | bool|      0 bits|    bit mask|                              2|           |            |ForceReset                                                                                                                                                                         |
*/
    /// <summary>Response: CoreCommonCorewriterAidNetworkConfigIprotocolRfControlFlagsSuccessResponse. </summary>
    internal class RfGetControlFlagsV1Response : IRfGetControlFlagsV1Response
    {   
     /// <summary>Gets unsigned byte representing length of response.</summary>   
        public byte Length { get; }
        /// <summary>
        /// The consumed slice of the input, at least 1 byte long and at least Length + 1.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;  // non-null

        /// <summary>Initializes a new instance of the RfGetControlFlagsV1Response class.</summary>
        /// <param name="rawBytes">Bytes from which to create the response</param>
        /// <param name="remainingBytes">Remaining bytes after parsing this response</param>  
        public RfGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {   
            (var Length, var InhibitWireless, var InhibitScatternet, var ForceReset) = 
                FromBytes(rawBytes, out remainingBytes);
            // Cuts the input at the offset where remainingBytes begins, since both segments share
            // the same array.
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            this.InhibitWireless = InhibitWireless;
            this.InhibitScatternet = InhibitScatternet;
            this.ForceReset = ForceReset;

        }


        /// <summary>Gets bool InhibitWireless.</summary>   
        public bool InhibitWireless { get; }
           
     
        /// <summary>Gets bool InhibitScatternet.</summary>   
        public bool InhibitScatternet { get; }
           
     
        /// <summary>Gets bool ForceReset.</summary>   
        public bool ForceReset { get; }
  
        /// <summary>Creates response in byte form for sending response.</summary>
        /// <param name="inhibitWireless">inhibitWireless</param>
        /// <param name="inhibitScatternet">inhibitScatternet</param>
        /// <param name="forceReset">forceReset</param>
        /// <returns>bytes for creating response</returns>       
        public static IReadOnlyList<byte> ToBytes(bool inhibitWireless, bool inhibitScatternet, bool forceReset)
        {  
            var bytes = new List<byte>();
            
            // Length 2 counts the two flag bytes that follow, so the result is always 3 bytes. For
            // example, inhibitWireless and inhibitScatternet true with forceReset false give 02 03
            // 00.
            byte length = 2;
 bytes.Add(length);
{
    byte tmp = 0;
    // Bit 0 (mask 1) holds InhibitWireless and bit 1 (mask 2) holds InhibitScatternet, matching
    // the masks FromBytes tests.
    if (inhibitWireless) tmp |= 1 << 0;
    if (inhibitScatternet) tmp |= 2;

    bytes.Add(tmp);
}
{
    byte tmp = 0;
    // ForceReset occupies bit 0 of the second flag byte; the other bits stay 0.
    if (forceReset) tmp |= 1 << 0;

    bytes.Add(tmp);
}


 if ( bytes.Count < 1 )
{
    bytes.AddRange(new byte[1 - bytes.Count]);
}

            return bytes;
        }

        /// <summary>Creates response from bytes.</summary>
        /// <param name="bytes">bytes for creating response</param>
        /// <param name="remainingBytes">bytes who not being processed</param>
        /// <returns>Length, InhibitWireless, InhibitScatternet, ForceReset</returns>
        public static (byte Length, bool InhibitWireless, bool InhibitScatternet, bool ForceReset)
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {      
    
            // Only the length byte is mandatory; an empty segment throws.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetControlFlagsV1");
            }

 var Length = ((byte[])bytes.Array)[bytes.Offset];

            // The data must cover the declared Length; for example, Length 2 needs 3 bytes. Length
            // 0 passes with a single byte.
            if (bytes.Count < Length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetControlFlagsV1");
            }
 // Each flag is false when its byte is missing, so a 1- or 2-byte reply still decodes. A set bit
 // gives true whatever the other bits hold, so bits other than the tested masks are ignored.
 var InhibitWireless = (bytes.Count >= 2  && (((bytes.Array[bytes.Offset + 1] & 1 << 0) != 0)))   ;

 var InhibitScatternet = (bytes.Count >= 2  && (((bytes.Array[bytes.Offset + 1] & 2) != 0)))   ;

 // ForceReset reads bit 0 at offset 2, which needs at least 3 bytes.
 var ForceReset = (bytes.Count >= 3  && (((bytes.Array[bytes.Offset + 2] & 1 << 0) != 0)))   ;

// The consumed size is the larger of 1 and Length + 1. For example, Length 2 in 5 bytes consumes 3
// and leaves 2 for the caller.
if (bytes.Count > Math.Max(1, Length+1))
{
    remainingBytes = bytes.Skip(Math.Max(1, Length+1));
}
else
{
    remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
}

            return (Length, InhibitWireless, InhibitScatternet, ForceReset);
        }   

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("RfGetControlFlagsV1Response(");
      
            sb.Append($"Length: {Length}");
     
     sb.Append($", InhibitWireless: {InhibitWireless}");     

     sb.Append($", InhibitScatternet: {InhibitScatternet}");     

     sb.Append($", ForceReset: {ForceReset}");     
            // Prints the consumed slice, which includes bytes beyond the known flags when Length
            // exceeds 2.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] { _rawBytes.ToHexString(" ") }" );
            sb.Append(")");
            return sb.ToString();
        }


        /// <summary>
        /// Returns the consumed slice as a read-only list that shares the input array.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}

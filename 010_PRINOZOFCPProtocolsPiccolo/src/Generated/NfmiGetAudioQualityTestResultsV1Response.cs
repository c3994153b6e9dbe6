using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The response body is a length byte followed by two 24-bit big-endian counters, blocks and
    /// errors.
    /// </summary>
    internal class NfmiGetAudioQualityTestResultsV1Response : INfmiGetAudioQualityTestResultsV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public NfmiGetAudioQualityTestResultsV1Response(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            var parsedData    = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this frame, the frame is cut at the start of the remaining
            // segment. This shares the caller's array and does not copy it.
            _rawBytes         = remainingBytes.Count > 0 
                    ? new ArraySegment<byte>(
                        rawBytes.Array,
                        rawBytes.Offset,
                        remainingBytes.Offset - rawBytes.Offset)
                    : rawBytes;
            Length = parsedData.Length;
            Blocks = parsedData.Blocks;
            Errors = parsedData.Errors;
            
            // bounds check Blocks
            Blocks.ThrowIfOutOfBounds(
                nameof(Blocks),
                0,
                16777215);

            // bounds check Errors
            Errors.ThrowIfOutOfBounds(
                nameof(Errors),
                0,
                16777215);

        }

        /// <summary>
        /// Returns the number of bytes in the response body
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Response data member
        /// </summary>
        public uint Blocks { get; }

        /// <summary>
        /// Response data member
        /// </summary>
        public uint Errors { get; }
        
        /// <summary>
        /// Serialize all data members into the bytes of a command response
        /// </summary>
        /// <returns>A byte list (.NET) suitable for serialization by a call to AIDng.NET</returns>
        public static IReadOnlyList<byte> ToBytes(
         uint blocks, 
         uint errors)
{
    var rtnVal         = new List<byte>();
 
    // length
    var length = (byte) 6;
    rtnVal.Add(length);
    
    // data/blocks
    rtnVal.AddRange(blocks.ToBigEndianBytes(3));

    // data/errors
    rtnVal.AddRange(errors.ToBigEndianBytes(3));

    // After the three-step build above the list always has 7 bytes, so this padding never adds
    // anything.
    if (rtnVal.Count < 1)
        rtnVal.AddRange(new byte[1 - rtnVal.Count]);
            
    return rtnVal;
}

        /// <summary>
        /// Deserialize the command response bytes into values for 
        /// all data members in this command response
        /// </summary>
        /// <param name="bytes">Serialized bytes to deserialize</param>
        /// <param name="remainingBytes">Returns bytes that follow the read frame</param>
        /// <returns>All values deserialized into a tuple</returns>
        public static (byte Length, uint Blocks, uint Errors) FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for NfmiGetAudioQualityTestResultsV1");

            var length = bytes.Array[bytes.Offset];

            // A length byte of 6 needs at least 7 bytes. A smaller length is accepted, and the
            // counters are still read whenever the bytes are there.
            if (bytes.Count < length+1) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for NfmiGetAudioQualityTestResultsV1");
            
            // GetUInt24 is given indexes relative to the segment, with the length byte at 0. For
            // bytes 06 00 01 00 00 00 02, blocks is 256 and errors is 2.
            var blocks = bytes.Count < 4 ? default :
                            bytes.GetUInt24(1, true);
            var errors = bytes.Count < 7 ? default :
                            bytes.GetUInt24(4, true);

            // Math.Max keeps the length byte itself consumed even when the length is 0.
            remainingBytes = 
                bytes.Count > Math.Max(1, length + 1) 
                    ? bytes.Skip(Math.Max(1, length+1)) 
                    : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, blocks, errors);
        }

         /// <summary>
         /// Returns a human readable string that describes the values of this response
         /// </summary>
         public override string ToString()
         {
             var sb = new StringBuilder("NfmiGetAudioQualityTestResultsV1Response(");

             sb.Append($"Length: {Length}");
             sb.Append($", Blocks: {Blocks}");
             sb.Append($", Errors: {Errors}");
             // ToHexString shows only the bytes of this frame, because _rawBytes was trimmed in
             // the constructor.
             sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

             sb.Append(")");
             
             return sb.ToString();
         }
    
         /// <summary>
         /// Returns a copy of the raw bytes that make up this response. The last byte GetBytes() is the last byte of the response
         /// then end of the frame starts with the byte following the last byte retrieved from GetBytes(). Unlike REST/HTTP in Piccolo
         /// calls it's quite easy to make inadvertent errors when extracting the command response, so this helps avoid those errors.
         /// </summary>
         public IReadOnlyList<byte> GetBytes() => this._rawBytes;     
    
    }
}

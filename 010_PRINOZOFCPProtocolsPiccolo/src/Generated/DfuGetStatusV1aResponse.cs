/*
 * Parses and builds the four-byte DFU status record with three flags: a length byte, a flag byte
 * (bit 0 Ready, bit 1 RequestInProgress, bit 2 ParcelWriteInProgress), then one byte each for the
 * state and error codes. The constructor runs FromBytes and copies the six tuple items into
 * properties. It also keeps the input cut down to the parsed record for GetBytes and ToString.
 * FromBytes checks the length byte and returns any bytes after the record as remainingBytes so
 * that decoding can continue. ToBytes produces the same layout from given values.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRINOZO.Common.Extensions.System;

// Assumptions / send and receive the emptyarray if no data...
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class DfuGetStatusV1aResponse : IDfuGetStatusV1aResponse
    {
        // Store a reference to the raw bytes for this response packet
        private readonly ArraySegment<Byte> _rawBytes;

        public DfuGetStatusV1aResponse(ArraySegment<Byte> rawBytes,out ArraySegment<Byte> remainingBytes)
        {
            var parseResult = FromBytes(rawBytes, out remainingBytes);
            // If a remainder exists, the stored segment stops at its offset: a 7-byte input at
            // offset 0, with the remainder starting at offset 4, keeps 4 bytes. The offset
            // subtraction requires remainingBytes to lie later in the same array as rawBytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes; // ignore any trailing / remaining bytes

            // Item1 is the length byte.
            Length = parseResult.Item1;
            // The three flags (items 2 to 4) are read from bits 0, 1 and 2 of one flag byte; the
            // state and error follow.
            Ready = parseResult.Item2;
            RequestInProgress = parseResult.Item3;
            ParcelWriteInProgress = parseResult.Item4;
            State = parseResult.Item5;
            Error = parseResult.Item6;
        }

        /// <summary>
        /// Length
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Ready
        /// </summary>
        public Boolean Ready { get; }

        /// <summary>
        /// Request In Progress
        /// </summary>
        public Boolean RequestInProgress { get; }

        /// <summary>
        /// Parcel Write In Progress
        /// </summary>
        public Boolean ParcelWriteInProgress { get; }

        /// <summary>
        /// DFU_STATE
        /// </summary>
        public DfuStatesV1 State { get; }

        /// <summary>
        /// DFU_ERROR_CODE
        /// </summary>
        public DfuErrors Error { get; }
        
        /// <summary>
        /// Convert into a byte array 
        /// </summary>
        /// <param name="ready">Ready</param>
        /// <param name="requestInProgress">Request In Progress</param>
        /// <param name="parcelWriteInProgress">Parcel Write In Progress</param>
        /// <param name="state">DFU_STATE</param>
        /// <param name="error">DFU_ERROR_CODE</param>
        /// <returns>The byte array little representing the packet to be sent over the AID</returns>
        public static IReadOnlyList<Byte> ToBytes(Boolean ready,Boolean requestInProgress,Boolean parcelWriteInProgress, DfuStatesV1 state, DfuErrors error)
        {
            List<Byte> byteArray = new List<Byte>();
            // The length counts the flag, state and error bytes but not itself.
            Byte length = 3;
            byteArray.Add(length);
            
            Byte _stateBitmap = 0;
            if(ready)
            {
                _stateBitmap |= (1 << 0);
            }
            if(requestInProgress)
            {
                _stateBitmap |= (1 << 1);
            }
            if(parcelWriteInProgress)
            {
                // Bit 2 is the only flag that this record has beyond the two-flag status response,
                // and FromBytes reads it from the same position.
                _stateBitmap |= (1 << 2);
            }
            byteArray.Add(_stateBitmap);
            // State and error are each cast to int and written as one byte, in that order.
            byteArray.AddRange(((int)state).ToBigEndianBytes(1));
            byteArray.AddRange(((int)error).ToBigEndianBytes(1));
            
            // Pad the buffer - ensuring that
            if(byteArray.Count < 4)
            {
                byteArray.AddRange(new Byte[4 - byteArray.Count]);
            }

            return byteArray;
        }


        public static (Byte,Boolean,Boolean,Boolean,DfuStatesV1, DfuErrors) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // At least four bytes are required, even when the length byte would allow fewer; this
            // check runs before any byte is read.
            if (bytes.Count < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DfuGetStatusV1a");
            }
            Byte length = bytes.Array[bytes.Offset + 0];
            // The length byte must be 3 or more and covered by the input: length 4 needs 5 bytes,
            // and an input of only 4 bytes throws here.
            if(length < 3 || bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DfuGetStatusV1a");
            }
            // Flag byte 5 (binary 101) gives Ready and ParcelWriteInProgress true and
            // RequestInProgress false; flag byte 7 sets all three.
            Boolean ready = bytes.Count >= 2 ? (bytes.Array[bytes.Offset + 1] & (1 << 0)) != 0 : (Boolean)(Object)default;
            Boolean requestInProgress = bytes.Count >= 2 ? (bytes.Array[bytes.Offset + 1] & (1 << 1)) != 0 : (Boolean)(Object)default;
            Boolean parcelWriteInProgress = bytes.Count >= 2 ? (bytes.Array[bytes.Offset + 1] & (1 << 2)) != 0 : (Boolean)(Object)default;
            // Any byte value is accepted for the state and error, because an enum cast never
            // fails.
            DfuStatesV1 state = (DfuStatesV1)(bytes.Count >= 3 ? bytes.Array[bytes.Offset + 2] : default);
            DfuErrors error = (DfuErrors)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : default);
            // Return any remaining bytes
            if (bytes.Count > Math.Max(4, length + 1))
            {
                // Parsing resumes at max(4, length + 1): with length 3 and 9 input bytes, the last
                // 5 are handed back. With length 6 and 9 bytes, only 2 are handed back, because
                // bytes 4 to 6 belong to this record even though no field reads them.
                remainingBytes = bytes.Skip(Math.Max(4, length + 1));
            }
            else
            {
                // An input that ends with the record returns the shared empty array, and the
                // constructor then keeps all of rawBytes.
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }

            return (length, ready,requestInProgress, parcelWriteInProgress, state, error);
        }

        public override String ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("DfuGetStatusV1aResponse(");
            stringBuilder.Append($"Length: {Length}");
            stringBuilder.Append($", Ready: {Ready}");
            stringBuilder.Append($", RequestInProgress: {RequestInProgress}");
            stringBuilder.Append($", ParcelWriteInProgress: {ParcelWriteInProgress}");
            stringBuilder.Append($", State: {State}");
            stringBuilder.Append($", Error: {Error}");
            // The count and hex dump show only the bytes kept by the constructor, not any trailing
            // remainder.
            stringBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
        
        public IReadOnlyList<Byte> GetBytes()
        {
            // Hands out the stored segment, which shares the caller's array rather than holding a
            // copy.
            return _rawBytes;
        }
    }
}

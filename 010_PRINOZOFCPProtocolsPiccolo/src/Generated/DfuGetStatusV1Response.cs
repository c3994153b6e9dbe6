/*
 * Parses and builds the four-byte DFU status record: a length byte, a flag byte whose bit 0 is
 * Ready and bit 1 is RequestInProgress, then one byte each for the state and error codes. The
 * constructor runs FromBytes and copies the fields out of its tuple. It also keeps the input
 * segment, trimmed to the parsed record, for GetBytes and ToString. FromBytes checks the length
 * byte and returns any bytes past the record as remainingBytes, so a caller can go on decoding.
 * ToBytes writes the same layout from a given set of values.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRINOZO.Common.Extensions.System;

// Assumptions / send and receive the emptyarray if no data...
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class DfuGetStatusV1Response : IDfuGetStatusV1Response
    {
        // Store a reference to the raw bytes for this response packet
        private readonly ArraySegment<Byte> _rawBytes;

        public DfuGetStatusV1Response(ArraySegment<Byte> rawBytes,out ArraySegment<Byte> remainingBytes)
        {
            var parseResult = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow the record, the stored segment ends where remainingBytes begins:
            // input at offset 10 holding 6 bytes, with the remainder at offset 14, keeps 4 bytes.
            // The length is the difference of the two offsets, so remainingBytes must be a later
            // slice of the same array as rawBytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes; // ignore any trailing / remaining bytes

            // Item1 is the length byte.
            Length = parseResult.Item1;
            // Items 2 and 3 come from bits 0 and 1 of the same flag byte.
            Ready = parseResult.Item2;
            RequestInProgress = parseResult.Item3;
            State = parseResult.Item4;
            Error = parseResult.Item5;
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
        /// <param name="state">DFU_STATE</param>
        /// <param name="error">DFU_ERROR_CODE</param>
        /// <returns>The byte array little representing the packet to be sent over the AID</returns>
        public static IReadOnlyList<Byte> ToBytes(Boolean ready,Boolean requestInProgress, DfuStatesV1 state, DfuErrors error)
        {
            List<Byte> byteArray = new List<Byte>();
            // The length byte counts only the bytes after itself (flags, state and error), so it
            // is 3 here.
            Byte length = 3;
            byteArray.Add(length);
            
            Byte _stateBitmap = 0;
            if(ready)
            {
                // Bit positions must match FromBytes: bit 0 is Ready and bit 1 is
                // RequestInProgress.
                _stateBitmap |= (1 << 0);
            }
            if(requestInProgress)
            {
                _stateBitmap |= (1 << 1);
            }
            byteArray.Add(_stateBitmap);
            // Each enum is cast to int and written as a single byte, state first and then error.
            byteArray.AddRange(((int)state).ToBigEndianBytes(1));
            byteArray.AddRange(((int)error).ToBigEndianBytes(1));
            
            // Pad the buffer - ensuring that
            if(byteArray.Count < 4)
            {
                byteArray.AddRange(new Byte[4 - byteArray.Count]);
            }

            return byteArray;
        }


        public static (Byte,Boolean,Boolean,DfuStatesV1, DfuErrors) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // Four bytes is the minimum whatever the length byte says; shorter input throws before
            // any field is read.
            if (bytes.Count < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DfuGetStatusV1");
            }
            Byte length = bytes.Array[bytes.Offset + 0];
            // The length must be at least 3 and the input must hold length + 1 bytes: a length of
            // 5 needs 6 bytes, or the call throws.
            if(length < 3 || bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DfuGetStatusV1");
            }
            // A flag byte of 3 sets both Ready and RequestInProgress; a flag byte of 1 sets only
            // Ready.
            Boolean ready = bytes.Count >= 2 ? (bytes.Array[bytes.Offset + 1] & (1 << 0)) != 0 : (Boolean)(Object)default;
            Boolean requestInProgress = bytes.Count >= 2 ? (bytes.Array[bytes.Offset + 1] & (1 << 1)) != 0 : (Boolean)(Object)default;
            // Casting a byte to an enum does not throw, so an unknown state or error value becomes
            // an unnamed enum value.
            DfuStatesV1 state = (DfuStatesV1)(bytes.Count >= 3 ? bytes.Array[bytes.Offset + 2] : default);
            DfuErrors error = (DfuErrors)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : default);
            // Return any remaining bytes
            if (bytes.Count > Math.Max(4, length + 1))
            {
                // The record ends at max(4, length + 1). With length 3 and 6 input bytes, the last
                // 2 are returned. A larger length makes its extra declared bytes part of this
                // record, and they are skipped.
                remainingBytes = bytes.Skip(Math.Max(4, length + 1));
            }
            else
            {
                // Nothing follows the record, and the constructor then keeps the whole input as
                // the raw bytes.
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }

            return (length, ready,requestInProgress, state, error);
        }

        public override String ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("DfuGetStatusV1Response(");
            stringBuilder.Append($"Length: {Length}");
            stringBuilder.Append($", Ready: {Ready}");
            stringBuilder.Append($", RequestInProgress: {RequestInProgress}");
            stringBuilder.Append($", State: {State}");
            stringBuilder.Append($", Error: {Error}");
            // Hex dump of the trimmed raw segment; DecodeResponseFromAid logs this whole string
            // through the logger's Debug call.
            stringBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
        
        public IReadOnlyList<Byte> GetBytes()
        {
            // Returns the trimmed segment, which still refers to the caller's array rather than a
            // copy of the bytes.
            return _rawBytes;
        }
    }
}

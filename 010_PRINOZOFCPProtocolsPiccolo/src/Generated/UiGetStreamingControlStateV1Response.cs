using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// V1 streaming control state, with only the TxPresent and SilentStreamActive flags in the
    /// control byte, then the source and stream type bytes.
    /// </summary>
    internal class UiGetStreamingControlStateV1Response : IUiGetStreamingControlStateV1Response
    {
        public byte Length { get; }
        public bool TxPresent { get; }
        public bool SilentStreamActive { get; }
        public AccessoryStreamingSourceTypes SourceType { get; }
        public StreamTypesV2 StreamType { get; }

        private readonly ArraySegment<byte> _rawBytes;

/// <summary>
/// Constructor for UiGetStreamingControlStateV1Response
/// </summary>
/// <param name="rawBytes">Raw bytes to decode data from</param>
        public UiGetStreamingControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var txPresent, var silentStreamActive, var sourceType, var streamType) = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this struct, only the consumed prefix is kept; otherwise the whole
            // input segment is kept.
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            // Length is not assigned here, so the property stays 0 even though FromBytes decodes
            // it.
            TxPresent = txPresent;
            SilentStreamActive = silentStreamActive;
            SourceType = sourceType;
            StreamType = streamType;
        }

        /// <summary>
/// Return the current streaming control state. This response has the following parameters:
/// 
/// - Length: Length of this struct.
/// 
/// - TxPresent: Bit flag 0x02 of the control state.
/// 
/// - SilentStreamActive: Bit flag 0x04 of the control state.
/// 
/// - SourceType: Returns the currently selected source type.
/// 
/// - StreamType: Returns the currently selected stream type.
/// </summary>
/// <param name="txPresent">TxPresent. Default: false</param>
/// <param name="silentStreamActive">SilentStreamActive. Default: false</param>
/// <param name="sourceType">SourceType</param>
/// <param name="streamType">StreamType</param>
        public static IReadOnlyList<byte> ToBytes(bool txPresent, bool silentStreamActive, AccessoryStreamingSourceTypes sourceType, StreamTypesV2 streamType)
        {
            var retVal = new List<byte>();
            // Three bytes follow the length byte, so four bytes are produced in all.
            byte length = (byte)0x03;
            retVal.Add(length);
            byte controlState = 0x00;
            if (txPresent) controlState |= (byte)0x02;
            if (silentStreamActive) controlState |= (byte)0x04;
            retVal.Add(controlState);
            retVal.AddRange(((int)sourceType).ToBigEndianBytes(1));
            retVal.AddRange(((int)streamType).ToBigEndianBytes(1));
            // This padding cannot run, because four bytes are always added before it.
            if (retVal.Count < 1) retVal.AddRange(new byte[1 - retVal.Count]);
            return retVal;
        }

        /// <summary>
/// Return the current streaming control state. This response has the following parameters:
/// 
/// - Length: Length of this struct.
/// 
/// - TxPresent: Bit flag 0x02 of the control state.
/// 
/// - SilentStreamActive: Bit flag 0x04 of the control state.
/// 
/// - SourceType: Returns the currently selected source type.
/// 
/// - StreamType: Returns the currently selected stream type.
/// </summary>
/// <param name="bytes">Bytes to decode data from</param>
/// <param name="remainingBytes">The left over bytes in the data segment after consuming the tx struct</param>
        public static (byte Length, bool TxPresent, bool SilentStreamActive, AccessoryStreamingSourceTypes SourceType, StreamTypesV2 StreamType)
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetStreamingControlStateV1");
            var length = bytes.Array[bytes.Offset];
            // A declared length larger than the data available throws; trailing bytes beyond the
            // declared length are allowed.
            if (bytes.Count < (length + 1)) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetStreamingControlStateV1");
            // The 0x08 and 0x10 bits of the control byte are ignored in this version.
            bool txPresent = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x02) != 0;
            bool silentStreamActive = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x04) != 0;
            // Fields past the end of the data default to 0, and values are cast without range
            // checks.
            AccessoryStreamingSourceTypes sourceType = (AccessoryStreamingSourceTypes)(bytes.Count >= 3 ? bytes.Array[bytes.Offset + 2] : 0x00);
            StreamTypesV2 streamType = (StreamTypesV2)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0x00);

            // Consumes max(1, length+1) bytes, so a length of 0 still consumes the length byte
            // itself.
            remainingBytes = (bytes.Count > Math.Max(1, length + 1)) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, txPresent, silentStreamActive, sourceType, streamType);
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(UiGetStreamingControlStateV1Response)}(");
            sb.Append($"{nameof(Length)}: {Length}");
            sb.Append($", {nameof(TxPresent)}: {TxPresent}");
            sb.Append($", {nameof(SilentStreamActive)}: {SilentStreamActive}");
            sb.Append($", {nameof(SourceType)}: {SourceType}");
            sb.Append($", {nameof(StreamType)}: {StreamType}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

    }
}

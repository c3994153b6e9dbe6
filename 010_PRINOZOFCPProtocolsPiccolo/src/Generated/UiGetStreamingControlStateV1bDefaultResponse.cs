using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Streaming control state with four flag bits in one control byte, followed by a source type
    /// byte and a stream type byte.
    /// </summary>
    internal class UiGetStreamingControlStateV1bDefaultResponse : IUiGetStreamingControlStateV1bDefaultResponse
    {
        public byte Length { get; }
        public bool TxPresent { get; }
        public bool SilentStreamActive { get; }
        public bool LeaLowBandwidthMode { get; }
        public bool BroadcastDevice { get; }
        public AccessoryStreamingSourceTypes SourceType { get; }
        public StreamTypesV2 StreamType { get; }

        private readonly ArraySegment<byte> _rawBytes;

/// <summary>
/// Constructor for UiGetStreamingControlStateV1bDefaultResponse
/// </summary>
/// <param name="rawBytes">Raw bytes to decode data from</param>
        public UiGetStreamingControlStateV1bDefaultResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var txPresent, var silentStreamActive, var leaLowBandwidthMode, var broadcastDevice, var sourceType, var streamType) = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this struct, only the consumed prefix is kept for GetBytes and
            // ToString; otherwise the whole input segment is kept.
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            // Length holds the value decoded by FromBytes.
            Length = length;
            TxPresent = txPresent;
            SilentStreamActive = silentStreamActive;
            LeaLowBandwidthMode = leaLowBandwidthMode;
            BroadcastDevice = broadcastDevice;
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
/// - LeaLowBandwidthMode: Bit flag 0x08 of the control state.
/// 
/// - BroadcastDevice: Bit flag 0x10 of the control state.
/// 
/// - SourceType: Returns the currently selected source type.
/// 
/// - StreamType: Returns the currently selected stream type.
/// </summary>
/// <param name="txPresent">TxPresent. Default: false</param>
/// <param name="silentStreamActive">SilentStreamActive. Default: false</param>
/// <param name="leaLowBandwidthMode">LeaLowBandwidthMode. Default: false</param>
/// <param name="broadcastDevice">BroadcastDevice. Default: false</param>
/// <param name="sourceType">SourceType</param>
/// <param name="streamType">StreamType</param>
        public static IReadOnlyList<byte> ToBytes(bool txPresent, bool silentStreamActive, bool leaLowBandwidthMode, bool broadcastDevice, AccessoryStreamingSourceTypes sourceType, StreamTypesV2 streamType)
        {
            var retVal = new List<byte>();
            // The length byte counts the bytes after itself: control state, source type and stream
            // type, giving 3.
            byte length = (byte)0x03;
            retVal.Add(length);
            byte controlState = 0x00;
            // Bit 0x01 is never set; the four flags use bits 0x02 through 0x10.
            if (txPresent) controlState |= (byte)0x02;
            if (silentStreamActive) controlState |= (byte)0x04;
            if (leaLowBandwidthMode) controlState |= (byte)0x08;
            if (broadcastDevice) controlState |= (byte)0x10;
            retVal.Add(controlState);
            retVal.AddRange(((int)sourceType).ToBigEndianBytes(1));
            retVal.AddRange(((int)streamType).ToBigEndianBytes(1));
            // This padding cannot run, because at least four bytes are always added before it.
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
/// - LeaLowBandwidthMode: Bit flag 0x08 of the control state.
/// 
/// - BroadcastDevice: Bit flag 0x10 of the control state.
/// 
/// - SourceType: Returns the currently selected source type.
/// 
/// - StreamType: Returns the currently selected stream type.
/// </summary>
/// <param name="bytes">Bytes to decode data from</param>
/// <param name="remainingBytes">The left over bytes in the data segment after consuming the tx struct</param>
        public static (byte Length, bool TxPresent, bool SilentStreamActive, bool LeaLowBandwidthMode, bool BroadcastDevice, AccessoryStreamingSourceTypes SourceType, StreamTypesV2 StreamType)
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetStreamingControlStateV1b");
            var length = bytes.Array[bytes.Offset];
            // A length of 3 needs at least 4 bytes; fewer throws before any field is read.
            if (bytes.Count < (length + 1)) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetStreamingControlStateV1b");
            // Each field after the length byte defaults to false or 0 when the data ends before
            // it. For example, [0x00] decodes with every flag false.
            bool txPresent = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x02) != 0;
            bool silentStreamActive = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x04) != 0;
            bool leaLowBandwidthMode = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x08) != 0;
            bool broadcastDevice = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x10) != 0;
            // The source and stream bytes are cast without range checks, so unknown values pass
            // through as undefined enum values.
            AccessoryStreamingSourceTypes sourceType = (AccessoryStreamingSourceTypes)(bytes.Count >= 3 ? bytes.Array[bytes.Offset + 2] : 0x00);
            StreamTypesV2 streamType = (StreamTypesV2)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0x00);

            // Consumes max(1, length+1) bytes. With length 3 in six bytes, remainingBytes holds
            // the last two.
            remainingBytes = (bytes.Count > Math.Max(1, length + 1)) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, txPresent, silentStreamActive, leaLowBandwidthMode, broadcastDevice, sourceType, streamType);
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(UiGetStreamingControlStateV1bDefaultResponse)}(");
            sb.Append($"{nameof(Length)}: {Length}");
            sb.Append($", {nameof(TxPresent)}: {TxPresent}");
            sb.Append($", {nameof(SilentStreamActive)}: {SilentStreamActive}");
            sb.Append($", {nameof(LeaLowBandwidthMode)}: {LeaLowBandwidthMode}");
            sb.Append($", {nameof(BroadcastDevice)}: {BroadcastDevice}");
            sb.Append($", {nameof(SourceType)}: {SourceType}");
            sb.Append($", {nameof(StreamType)}: {StreamType}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

    }
}

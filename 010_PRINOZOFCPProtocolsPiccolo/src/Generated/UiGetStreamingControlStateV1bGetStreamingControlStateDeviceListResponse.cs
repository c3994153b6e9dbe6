using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Streaming control state variant in which the source byte must equal DeviceList; it adds a
    /// fifth byte giving the device-list index.
    /// </summary>
    internal class UiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse : IUiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse
    {
        public byte Length { get; }
        public bool TxPresent { get; }
        public bool SilentStreamActive { get; }
        public bool LeaLowBandwidthMode { get; }
        public bool BroadcastDevice { get; }
        /// <summary>
        /// This is static and constant because the decoder rejects any other source value.
        /// </summary>
        public static AccessoryStreamingSourceTypes SourceType { get; } = AccessoryStreamingSourceTypes.DeviceList;
        public StreamTypesV2 StreamType { get; }
        public byte DeviceListIndex { get; }

        private readonly ArraySegment<byte> _rawBytes;

/// <summary>
/// Constructor for UiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse
/// </summary>
/// <param name="rawBytes">Raw bytes to decode data from</param>
        public UiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var txPresent, var silentStreamActive, var leaLowBandwidthMode, var broadcastDevice, var streamType, var deviceListIndex) = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this struct, only the consumed prefix is kept for GetBytes and
            // ToString; otherwise the whole input segment is kept.
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            // Length is assigned from the value that FromBytes decodes.
            Length = length;
            TxPresent = txPresent;
            SilentStreamActive = silentStreamActive;
            LeaLowBandwidthMode = leaLowBandwidthMode;
            BroadcastDevice = broadcastDevice;
            StreamType = streamType;
            DeviceListIndex = deviceListIndex;
            // The bounds 0 to 255 cover every byte value, so this check never throws.
            DeviceListIndex.ThrowIfOutOfBounds(nameof(DeviceListIndex), (byte)0, (byte)255);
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
        /// - SourceType: Always DeviceList.
        /// 
        /// - StreamType: Returns the currently selected stream type for the active device.
        /// 
        /// - DeviceListIndex: Index of the currently active streaming device in the device list.
        /// </summary>
        /// <param name="txPresent">TxPresent. Default: false</param>
        /// <param name="silentStreamActive">SilentStreamActive. Default: false</param>
        /// <param name="leaLowBandwidthMode">LeaLowBandwidthMode. Default: false</param>
        /// <param name="broadcastDevice">BroadcastDevice. Default: false</param>
        /// <param name="streamType">StreamType</param>
        /// <param name="deviceListIndex">DeviceListIndex</param>
        public static IReadOnlyList<byte> ToBytes(bool txPresent, bool silentStreamActive, bool leaLowBandwidthMode, bool broadcastDevice, StreamTypesV2 streamType, byte deviceListIndex)
        {
            var retVal = new List<byte>();
            // Counts the four bytes after the length byte: control, source, stream type and index.
            byte length = (byte)0x04;
            retVal.Add(length);
            byte controlState = 0x00;
            if (txPresent) controlState |= (byte)0x02;
            if (silentStreamActive) controlState |= (byte)0x04;
            if (leaLowBandwidthMode) controlState |= (byte)0x08;
            if (broadcastDevice) controlState |= (byte)0x10;
            retVal.Add(controlState);
            // The source byte is always written as DeviceList so that FromBytes on this class
            // accepts the output.
            retVal.AddRange(((int)AccessoryStreamingSourceTypes.DeviceList).ToBigEndianBytes(1));
            retVal.AddRange(((int)streamType).ToBigEndianBytes(1));
            retVal.AddRange(deviceListIndex.ToBigEndianBytes(1));
            // This padding cannot run, because five bytes are always added before it.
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
/// - SourceType: Always DeviceList.
/// 
/// - StreamType: Returns the currently selected stream type for the active device.
/// 
/// - DeviceListIndex: Index of the currently active streaming device in the device list.
/// </summary>
/// <param name="bytes">Bytes to decode data from</param>
/// <param name="remainingBytes">The left over bytes in the data segment after consuming the tx struct</param>
        public static (byte Length, bool TxPresent, bool SilentStreamActive, bool LeaLowBandwidthMode, bool BroadcastDevice, StreamTypesV2 StreamType, byte DeviceListIndex)
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetStreamingControlStateV1b");
            var length = bytes.Array[bytes.Offset];
            if (bytes.Count < (length + 1)) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetStreamingControlStateV1b");
            bool txPresent = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x02) != 0;
            bool silentStreamActive = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x04) != 0;
            bool leaLowBandwidthMode = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x08) != 0;
            bool broadcastDevice = bytes.Count < 2 ? default : (bytes.Array[bytes.Offset + 1] & 0x10) != 0;
            // The source byte at offset 2 is read without a Count check, unlike the fields around
            // it; a segment shorter than three bytes fails with an index error rather than a
            // protocol exception.
            if (bytes.Array[bytes.Offset + 2] != (int)AccessoryStreamingSourceTypes.DeviceList)
                throw new PiccoloProtocolCommandException("Unexpected sourceType value");
            // The stream type is cast without a range check, so unknown values pass through as
            // undefined enum values.
            StreamTypesV2 streamType = (StreamTypesV2)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0x00);
            // The index defaults to 0 when there are fewer than five bytes, which looks the same
            // as a real index of 0.
            byte deviceListIndex = bytes.Count < 5 ? default : bytes.Array[bytes.Offset + 4];

            // Consumes max(1, length+1) bytes. With length 4 in five bytes, nothing remains and
            // the shared empty segment is returned.
            remainingBytes = (bytes.Count > Math.Max(1, length + 1)) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, txPresent, silentStreamActive, leaLowBandwidthMode, broadcastDevice, streamType, deviceListIndex);
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(UiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse)}(");
            sb.Append($"{nameof(Length)}: {Length}");
            sb.Append($", {nameof(TxPresent)}: {TxPresent}");
            sb.Append($", {nameof(SilentStreamActive)}: {SilentStreamActive}");
            sb.Append($", {nameof(LeaLowBandwidthMode)}: {LeaLowBandwidthMode}");
            sb.Append($", {nameof(BroadcastDevice)}: {BroadcastDevice}");
            sb.Append($", {nameof(SourceType)}: {SourceType}");
            sb.Append($", {nameof(StreamType)}: {StreamType}");
            sb.Append($", {nameof(DeviceListIndex)}: {DeviceListIndex}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

    }
}

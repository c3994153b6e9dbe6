/*
 * Decodes and encodes the Streaming2Control state reply: a length byte, then a payload of one flag
 * byte and three one-byte fields. The constructor runs FromBytes, which checks that the declared
 * payload fits, reads each field only if the length reaches it, and reports the bytes after this
 * message through remainingBytes. The constructor then keeps only this message's bytes for
 * GetBytes and ToString. ToBytes builds the same layout from values, always with a length of 4.
 */
using PRINOZO.Common.Extensions.System;

using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class UiGetStreaming2ControlStateV1Response : IUiGetStreaming2ControlStateV1Response
	{
		public byte Length { get; }

		public bool TxPresent { get; }

		public bool SilentStreamActive { get; }

		public bool LeaLowBandwidthMode { get; }

		public bool BroadcastDevice { get; }

		public bool BisSyncSuspended { get; }

		public AuracastBroadcastStates BroadcastState { get; }

		public StreamTypesV2 StreamType { get; }

		public byte DeviceListIndex { get; }

		private readonly ArraySegment<byte> _rawBytes;

		public UiGetStreaming2ControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var parsedResponse = FromBytes(rawBytes, out remainingBytes);
			// When trailing data follows, the kept slice ends where remainingBytes begins, so
			// GetBytes and the hex dump in ToString cover only this message. When nothing follows,
			// the whole input segment is kept.
			this._rawBytes = (remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes);
			Length = parsedResponse.Item1;
			TxPresent = parsedResponse.Item2;
			SilentStreamActive = parsedResponse.Item3;
			LeaLowBandwidthMode = parsedResponse.Item4;
			BroadcastDevice = parsedResponse.Item5;
			BisSyncSuspended = parsedResponse.Item6;
			BroadcastState = parsedResponse.Item7;
			StreamType = parsedResponse.Rest.Item1;
			DeviceListIndex = parsedResponse.Rest.Item2;
			DeviceListIndex.ThrowIfOutOfBounds("DeviceListIndex", 0, 255);
		}

		/// <summary>
		/// Writes [4, flags, broadcastState, streamType, deviceListIndex]. The flag bits are
		/// TxPresent 0x02, SilentStreamActive 0x04, LeaLowBandwidthMode 0x08, BroadcastDevice 0x10
		/// and BisSyncSuspended 0x20; bit 0x01 is never set. For example, txPresent and
		/// broadcastDevice true with the rest false give a flag byte of 0x12.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool txPresent, bool silentStreamActive, bool leaLowBandwidthMode, bool broadcastDevice, bool bisSyncSuspended, AuracastBroadcastStates broadcastState, StreamTypesV2 streamType, byte deviceListIndex)
		{
			var list = new List<byte>();
			byte b = 4;
			list.Add(b);
			byte b2 = 0;
			if (txPresent)
			{
				b2 |= 2;
			}
			if (silentStreamActive)
			{
				b2 |= 4;
			}
			if (leaLowBandwidthMode)
			{
				b2 |= 8;
			}
			if (broadcastDevice)
			{
				b2 |= 0x10;
			}
			if (bisSyncSuspended)
			{
				b2 |= 0x20;
			}
			list.Add(b2);
			// The enums are written by numeric value, one byte each, in the order FromBytes reads
			// them at offsets 2, 3 and 4.
			list.AddRange(((int)broadcastState).ToBigEndianBytes(1));
			list.AddRange(((int)streamType).ToBigEndianBytes(1));
			list.AddRange(deviceListIndex.ToBigEndianBytes(1));
			if (list.Count < 1)
			{
				list.AddRange(new byte[1 - list.Count]);
			}
			return list;
		}

		public static (byte Length, bool TxPresent, bool SilentStreamActive, bool LeaLowBandwidthMode, bool BroadcastDevice, bool BisSyncSuspended, AuracastBroadcastStates BroadcastState, StreamTypesV2 StreamType, byte DeviceListIndex) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// The segment must hold at least 1 + length bytes. For example, length byte 4 needs
			// five bytes, so a four-byte segment throws ArgumentOutOfRangeException instead of
			// being read past its end.
			if (bytes.Count < 1)
			{
				throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for UiGetStreaming2ControlStateV1");
			}
			byte b = bytes.Array[bytes.Offset];
			if (bytes.Count < b + 1)
			{
				throw new ArgumentOutOfRangeException("bytes", "The aid returned insufficient data for UiGetStreaming2ControlStateV1");
			}
			// All five flags come from the byte at offset 1, tested with the same masks ToBytes
			// sets. A length of 0 makes every flag false without touching that byte.
			bool item = b >= 1 && (bytes.Array[bytes.Offset + 1] & 2) != 0;
			bool item2 = b >= 1 && (bytes.Array[bytes.Offset + 1] & 4) != 0;
			bool item3 = b >= 1 && (bytes.Array[bytes.Offset + 1] & 8) != 0;
			bool item4 = b >= 1 && (bytes.Array[bytes.Offset + 1] & 0x10) != 0;
			bool item5 = b >= 1 && (bytes.Array[bytes.Offset + 1] & 0x20) != 0;
			// Each field is read only if the declared payload reaches it, so a short length byte
			// such as 1 makes later fields decode as false or zero rather than reading bytes that
			// belong to the next message.
			AuracastBroadcastStates item6 = (AuracastBroadcastStates)((b >= 2) ? bytes.Array[bytes.Offset + 2] : 0);
			StreamTypesV2 item7 = (StreamTypesV2)((b >= 3) ? bytes.Array[bytes.Offset + 3] : 0);
			byte item8 = ((b >= 4) ? bytes.Array[bytes.Offset + 4] : (byte)0);
			// The bytes consumed are the length byte plus the payload. With length 4 in a
			// seven-byte segment, five bytes are consumed and the last two are returned as
			// remainingBytes; when nothing follows, the shared empty array is returned.
			int num = Math.Max(1, b + 1);
			remainingBytes = ((bytes.Count > num) ? bytes.Skip(num) : PiccoloProtocolExtensions.EmptyByteArray);
			return (Length: b, TxPresent: item, SilentStreamActive: item2, LeaLowBandwidthMode: item3, BroadcastDevice: item4, BisSyncSuspended: item5, BroadcastState: item6, StreamType: item7, DeviceListIndex: item8);
		}

		/// <summary>
		/// The text ends with the count and space-separated hex of the kept raw slice, not of the
		/// whole input.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder("UiGetStreaming2ControlStateV1Response(");
			stringBuilder.Append($"Length: {Length}");
			stringBuilder.Append($", TxPresent: {TxPresent}");
			stringBuilder.Append($", SilentStreamActive: {SilentStreamActive}");
			stringBuilder.Append($", LeaLowBandwidthMode: {LeaLowBandwidthMode}");
			stringBuilder.Append($", BroadcastDevice: {BroadcastDevice}");
			stringBuilder.Append($", BisSyncSuspended: {BisSyncSuspended}");
			stringBuilder.Append($", BroadcastState: {BroadcastState}");
			stringBuilder.Append($", StreamType: {StreamType}");
			stringBuilder.Append($", DeviceListIndex: {DeviceListIndex}");
			stringBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}

		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}

/*
 * Decodes and encodes the StreamingControl state reply for the V1a request: a length byte, a flag
 * byte and two one-byte enum fields. The constructor parses through FromBytes, keeps only this
 * message's bytes for GetBytes and ToString, and copies the parsed fields into properties. ToBytes
 * writes the same four-byte layout with a length of 3.
 */
using PRINOZO.Common.Extensions.System;

using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class UiGetStreamingControlStateV1aResponse : IUiGetStreamingControlStateV1aResponse
	{
		public byte Length { get; }

		public bool TxPresent { get; }

		public bool SilentStreamActive { get; }

		public bool LeaLowBandwidthMode { get; }

		public AccessoryStreamingSourceTypes SourceType { get; }

		public StreamTypesV2 StreamType { get; }

		private readonly ArraySegment<byte> _rawBytes;

		public UiGetStreamingControlStateV1aResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var parsedResponse = FromBytes(rawBytes, out remainingBytes);
			// When trailing data follows, the kept slice stops at the start of remainingBytes;
			// otherwise the whole input is kept.
			this._rawBytes = (remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes);
			TxPresent = parsedResponse.Item2;
			SilentStreamActive = parsedResponse.Item3;
			LeaLowBandwidthMode = parsedResponse.Item4;
			SourceType = parsedResponse.Item5;
			StreamType = parsedResponse.Item6;
		}

		/// <summary>
		/// The flag bits are TxPresent 0x02, SilentStreamActive 0x04 and LeaLowBandwidthMode 0x08.
		/// For example, only silentStreamActive set gives [3, 0x04, sourceType, streamType], with
		/// each enum written as one byte.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool txPresent, bool silentStreamActive, bool leaLowBandwidthMode, AccessoryStreamingSourceTypes sourceType, StreamTypesV2 streamType)
		{
			var list = new List<byte>();
			byte b = 3;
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
			list.Add(b2);
			list.AddRange(((int)sourceType).ToBigEndianBytes(1));
			list.AddRange(((int)streamType).ToBigEndianBytes(1));
			if (list.Count < 1)
			{
				list.AddRange(new byte[1 - list.Count]);
			}
			return list;
		}

		public static (byte Length, bool TxPresent, bool SilentStreamActive, bool LeaLowBandwidthMode, AccessoryStreamingSourceTypes SourceType, StreamTypesV2 StreamType) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Count < 1)
			{
				throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for UiGetStreamingControlStateV1a");
			}
			byte b = bytes.Array[bytes.Offset];
			// The declared payload must fit in the segment: length 3 needs four bytes, or
			// ArgumentOutOfRangeException is thrown.
			if (bytes.Count < b + 1)
			{
				throw new ArgumentOutOfRangeException("bytes", "The aid returned insufficient data for UiGetStreamingControlStateV1a");
			}
			// Each field's presence is tested against the segment's total byte count, not against
			// the length byte. A one-byte segment therefore yields three false flags and zero for
			// both enums.
			bool item = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 2) != 0;
			bool item2 = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 4) != 0;
			bool item3 = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 8) != 0;
			AccessoryStreamingSourceTypes item4 = (AccessoryStreamingSourceTypes)((bytes.Count >= 3) ? bytes.Array[bytes.Offset + 2] : 0);
			StreamTypesV2 item5 = (StreamTypesV2)((bytes.Count >= 4) ? bytes.Array[bytes.Offset + 3] : 0);
			// The bytes consumed are length plus one, and at least one. Length 3 in a six-byte
			// segment leaves two bytes in remainingBytes.
			int num = Math.Max(1, b + 1);
			remainingBytes = ((bytes.Count > num) ? bytes.Skip(num) : PiccoloProtocolExtensions.EmptyByteArray);
			return (Length: b, TxPresent: item, SilentStreamActive: item2, LeaLowBandwidthMode: item3, SourceType: item4, StreamType: item5);
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder("UiGetStreamingControlStateV1aResponse(");
			stringBuilder.Append($"Length: {Length}");
			stringBuilder.Append($", TxPresent: {TxPresent}");
			stringBuilder.Append($", SilentStreamActive: {SilentStreamActive}");
			stringBuilder.Append($", LeaLowBandwidthMode: {LeaLowBandwidthMode}");
			stringBuilder.Append($", SourceType: {SourceType}");
			stringBuilder.Append($", StreamType: {StreamType}");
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

/*
 * Decodes the V1b streaming control state reply, which has two layouts told apart by the byte at
 * offset 2: the value 14 selects the device-list layout, and anything else selects the default
 * layout. FromBytes first runs the matching layout's parser, which validates the data and sets
 * remainingBytes. It then reads the length, flag, source type and stream type bytes and copies the
 * message bytes into ResponseBytes. Either layout's response can be produced by re-parsing the
 * kept raw bytes, and ToString uses whichever conversion returns a result.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class UiGetStreamingControlStateV1bBaseResponse : IUiGetStreamingControlStateV1bBaseResponse
	{
		public byte Length { get; }

		public byte Flags { get; }

		public AccessoryStreamingSourceTypes SourceType { get; }

		public StreamTypesV2 StreamType { get; }

		public IReadOnlyList<byte> ResponseBytes { get; }

		private readonly ArraySegment<byte> _rawBytes;

		public UiGetStreamingControlStateV1bBaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var parsedResponse = FromBytes(rawBytes, out remainingBytes);
			// The kept slice stops where remainingBytes starts, so the re-parsing conversions
			// below see only this message.
			this._rawBytes = (remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes);
			Flags = parsedResponse.Item2;
			SourceType = parsedResponse.Item3;
			StreamType = parsedResponse.Item4;
			ResponseBytes = parsedResponse.Item5;
			Flags.ThrowIfOutOfBounds("Flags", 0, 255);
		}

		/// <summary>
		/// Re-parses the kept raw bytes as the default layout. Any exception from that parse is
		/// logged at debug level and becomes a null result instead of propagating.
		/// </summary>
		public IUiGetStreamingControlStateV1bDefaultResponse ToDefaultResponse()
		{
			ArraySegment<byte> _;
			try
			{
				return new UiGetStreamingControlStateV1bDefaultResponse(this._rawBytes, out _);
			}
			catch (Exception)
			{
				Logger.Common().BindCategory("PiccoloProtocol").Debug("Could not convert from UiGetStreamingControlStateV1bBaseResponse to UiGetStreamingControlStateV1bDefaultResponse");
			}
			return null;
		}

		/// <summary>
		/// Returns the device-list view only when the raw bytes reach offset 2 and that byte is 14.
		/// Fewer than three bytes, or any other selector value, gives null.
		/// </summary>
		public IUiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse ToGetStreamingControlStateDeviceListResponse()
		{
			if (this._rawBytes.Count < 3)
			{
				return null;
			}
			if (this._rawBytes.Count < 3)
			{
				throw new ArgumentOutOfRangeException("_rawBytes", "Data contains less than the minimum number of bytes for UiGetStreamingControlStateV1b");
			}
			if (this._rawBytes.Array[this._rawBytes.Offset + 2] == 14)
			{
				return new UiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse(this._rawBytes, out ArraySegment<byte> _);
			}
			return null;
		}

		/// <summary>
		/// Copies the given bytes unchanged; no length byte or flag byte is added.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
		{
			List<byte> list = new List<byte>();
			list.AddRange(responseBytes);
			return list;
		}

		public static (byte Length, byte Flags, AccessoryStreamingSourceTypes SourceType, StreamTypesV2 StreamType, IReadOnlyList<byte> ResponseBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			bool flag = false;
			int? num = null;
			remainingBytes = default(ArraySegment<byte>);
			// Segments shorter than three bytes cannot carry the selector byte, so they go
			// straight to the default layout.
			if (bytes.Count >= 3)
			{
				if (bytes.Array[bytes.Offset + 2] == 14)
				{
					UiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse.FromBytes(bytes, out remainingBytes);
					flag = true;
					// num is the minimum size of the selected layout; it sets the lower bound for
					// the length of ResponseBytes below.
					num = 3;
				}
			}
			if (!flag)
			{
				UiGetStreamingControlStateV1bDefaultResponse.FromBytes(bytes, out remainingBytes);
				num = 1;
			}
			// The length byte is read only after the layout parser has accepted the segment.
			byte b = bytes.Array[bytes.Offset];
			if (bytes.Count < b)
			{
				throw new ArgumentOutOfRangeException("bytes", "The aid returned insufficient data for UiGetStreamingControlStateV1b");
			}
			byte item = ((bytes.Count >= 2) ? bytes.Array[bytes.Offset + 1] : (byte)0);
			AccessoryStreamingSourceTypes item2 = (AccessoryStreamingSourceTypes)((bytes.Count >= 3) ? bytes.Array[bytes.Offset + 2] : 0);
			StreamTypesV2 item3 = (StreamTypesV2)((bytes.Count >= 4) ? bytes.Array[bytes.Offset + 3] : 0);
			// ResponseBytes is a copy of the first max(num, length + 1) bytes. Length byte 5 with
			// selector 14 gives max(3, 6) = 6 bytes, and length byte 0 in the default layout gives
			// max(1, 1) = 1 byte.
			byte[] item4 = bytes.TakeRange(0, Math.Max(num.Value, b + 1)).ToArray();
			return (Length: b, Flags: item, SourceType: item2, StreamType: item3, ResponseBytes: item4);
		}
		/// <summary>
		/// Uses the device-list rendering first, then the default one. Only if neither conversion
		/// returns a result does it fall back to the base fields and ResponseBytes in hex.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			IUiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse stateV1bGetStreamingControlStateDeviceListResponse = this.ToGetStreamingControlStateDeviceListResponse();
			if (stateV1bGetStreamingControlStateDeviceListResponse != null)
			{
				return stateV1bGetStreamingControlStateDeviceListResponse.ToString();
			}
			IUiGetStreamingControlStateV1bDefaultResponse stateV1bDefaultResponse = this.ToDefaultResponse();
			if (stateV1bDefaultResponse != null)
			{
				return stateV1bDefaultResponse.ToString();
			}
			if (stringBuilder.Length == 0)
			{
				stringBuilder.Append("UiGetStreamingControlStateV1bBaseResponse(");
				stringBuilder.Append($"Length: {Length}");
				stringBuilder.Append($", Flags: {Flags}");
				stringBuilder.Append($", SourceType: {SourceType}");
				stringBuilder.Append($", StreamType: {StreamType}");
				stringBuilder.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
			}
			return stringBuilder.ToString();
		}

		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}

/*
 * Holds the decoded reply to the radio-info query: a length byte followed by five 16-bit values.
 * FromBytes does the parsing and also reports the bytes that follow the message. The constructor
 * calls FromBytes, keeps only the consumed bytes for ToString and GetBytes, and copies the tuple
 * into read-only properties. ToBytes writes the same 11-byte layout.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using System.Collections.Generic;
using System;
using PRINOZO.Common.Extensions.System;
using System.Linq;
using System.Text;
	/// <summary>Contains radio information.</summary>
	internal class NfmiGetRadioInfoV1Response : INfmiGetRadioInfoV1Response
	{
		/// <summary>
		/// Covers only the bytes this message consumed, not whatever follows it in the input.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		/// <remarks>Not Implemented: Dynamic length section</remarks>
		public NfmiGetRadioInfoV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var tuple = FromBytes(rawBytes, out remainingBytes);

			// The consumed size is the gap between the two offsets, so remainingBytes must view
			// the same array. Example: rawBytes at offset 4 holding 13 bytes, with a length byte
			// of 10, leaves remainingBytes at offset 15, and 11 bytes are kept. With nothing left
			// over, the whole input is kept.
			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
			Length = tuple.length;
			SyncDelta = tuple.syncDelta;
			CarrierFrequencyOffset = tuple.carrierFrequencyOffset;
			TransmitPower = tuple.transmitPower;
			CTuning = tuple.cTuning;
			RTuning = tuple.rTuning;
			SyncDelta.ThrowIfOutOfBounds(nameof(SyncDelta), (ushort)0, (ushort)65535);
			CarrierFrequencyOffset.ThrowIfOutOfBounds(nameof(CarrierFrequencyOffset), (ushort)0, (ushort)65535);
			TransmitPower.ThrowIfOutOfBounds(nameof(TransmitPower), (ushort)0, (ushort)65535);
			CTuning.ThrowIfOutOfBounds(nameof(CTuning), (ushort)0, (ushort)65535);
			RTuning.ThrowIfOutOfBounds(nameof(RTuning), (ushort)0, (ushort)65535);
		}

		/// <summary>Length (bytes) of the rest of the returned information (10)</summary>
		public byte Length { get; }

		/// <summary>Sync Delta (filtered)</summary>
		public ushort SyncDelta { get; }

		/// <summary>Carrier Frequency Offset (filtered)</summary>
		public ushort CarrierFrequencyOffset { get; }

		/// <summary>Transmit power setting</summary>
		public ushort TransmitPower { get; }

		/// <summary>C Tuning value</summary>
		public ushort CTuning { get; }

		/// <summary>Maximum R tuning value (limited to maximum tuning range)</summary>
		public ushort RTuning { get; }

		public static IReadOnlyList<byte> ToBytes(ushort syncDelta, ushort carrierFrequencyOffset, ushort transmitPower, ushort cTuning, ushort rTuning)
		{
			var rtnBytes = new List<byte>();
			// The length counts only the payload after it: five two-byte fields make 10, so the
			// whole message is 11 bytes.
			var length = (byte)0x0a;
			rtnBytes.Add(length);

			rtnBytes.AddRange(syncDelta.ToBigEndianBytes(2));

			rtnBytes.AddRange(carrierFrequencyOffset.ToBigEndianBytes(2));

			rtnBytes.AddRange(transmitPower.ToBigEndianBytes(2));

			rtnBytes.AddRange(cTuning.ToBigEndianBytes(2));

			rtnBytes.AddRange(rTuning.ToBigEndianBytes(2));

			if (rtnBytes.Count < 1)
				rtnBytes.AddRange(new byte[1 - rtnBytes.Count]);
			return rtnBytes; // Fixed length section
		}

		public static (byte length, ushort syncDelta, ushort carrierFrequencyOffset, ushort transmitPower, ushort cTuning, ushort rTuning) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// The length byte is the only byte that must be present; an empty segment fails here.
			if (bytes.Count < 1)
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for NfmiGetRadioInfoV1");

			var length = bytes.Array[bytes.Offset];

			// The segment must hold the length byte plus the payload it announces; a length of 10
			// needs at least 11 bytes.
			if (bytes.Count < length + 1)
				throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for NfmiGetRadioInfoV1");
			// Each field is read at its fixed position only when the segment is long enough to
			// contain it; otherwise it stays 0. The check uses the segment's size, not the length
			// byte.
			var syncDelta = bytes.Count < 3 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(1);

			var carrierFrequencyOffset = bytes.Count < 5 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(3);

			var transmitPower = bytes.Count < 7 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(5);

			var cTuning = bytes.Count < 9 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(7);

			var rTuning = bytes.Count < 11 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(9);

			// Bytes after the length byte and its payload go back to the caller. Math.Max keeps at
			// least the length byte consumed. With no extra bytes, the shared empty array is
			// returned.
			remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

			return (length, syncDelta, carrierFrequencyOffset, transmitPower, cTuning, rTuning);
		}

		public override string ToString()
		{
			var rtn = new StringBuilder("NfmiGetRadioInfoV1Response(");
			
			rtn.Append($"Length: {this.Length}");
			rtn.Append($", SyncDelta: {this.SyncDelta}");
			rtn.Append($", CarrierFrequencyOffset: {this.CarrierFrequencyOffset}");
			rtn.Append($", TransmitPower: {this.TransmitPower}");
			rtn.Append($", CTuning: {this.CTuning}");
			rtn.Append($", RTuning: {this.RTuning}");
			rtn.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			rtn.Append(")");
			return rtn.ToString();
		}

		/// <remarks>
		///   Called by the command processor to retrieve the original bytes
		///   on a protocol stack error, so they can be used for diagnostics.
		/// </remarks>
		public IReadOnlyList<byte> GetBytes() => _rawBytes;
	}
}

/*
 * Decodes and encodes one fixed-layout, big-endian fault-log record. FromBytes reads a 3-byte
 * length header and a 4-byte version that must equal 9. It then reads each field at a fixed
 * offset, giving zero or false to any field whose bytes are missing, and returns the bytes left
 * after the record. The constructor calls FromBytes, keeps the slice it consumed for GetBytes and
 * ToString, copies the decoded tuple into read-only properties and then range-checks them. ToBytes
 * builds the same layout from separate values, with a constant length header.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using PRINOZO.Common.Extensions.System;
	using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

	/// <summary>
	/// Immutable view of a single decoded record, with a static encoder and decoder that share one
	/// byte layout: header at 0–2, version at 3–6, and fields packed from offset 7 up to a 2-byte
	/// value at 111–112, 113 bytes in all.
	/// </summary>
	internal class AfsReadBleFaultLogV1FaultLogV3Response : IAfsReadBleFaultLogV1FaultLogV3Response {
		/// <summary>
		/// Slice of the constructor's input that this record consumed. It is the source for
		/// GetBytes and for the hex dump in ToString.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		/// <summary>
		/// Decodes first, so a short header or a wrong version throws before any property is set.
		/// Also hands back, through remainingBytes, whatever follows the record so a caller can
		/// keep parsing.
		/// </summary>
		public AfsReadBleFaultLogV1FaultLogV3Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
			var response = FromBytes(rawBytes, out remainingBytes);
			// When bytes remain, the record is the span from the input's start up to where the
			// remainder begins. For example, a 120-byte input with header 110 has its remainder
			// start 113 bytes in, so _rawBytes covers 113 bytes. This relies on FromBytes
			// returning the remainder as part of the same array. When nothing remains, the whole
			// input is kept.
			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
			// Holds the raw header value, which counts the bytes after the 3-byte header rather
			// than the whole record.
			LengthRead = response.lengthRead;
			StandbyPreventAllowed = response.standbyPreventAllowed;
			StandbyPreventRequest = response.standbyPreventRequest;
			StandbyAllowAllowed = response.standbyAllowAllowed;
			StandbyAllowRequesst = response.standbyAllowRequesst;

			// Filename may come out shorter than four characters, or contain zero characters,
			// depending on the bytes that were present.
			Filename = response.filename;

			Location = response.location;

			ResetStatus = response.resetStatus;

			WatchdogResetCount = response.watchdogResetCount;

			BodResetCount = response.bodResetCount;

			AdditionalArg1 = response.additionalArg1;

			AdditionalArg2 = response.additionalArg2;

			StreamIsActive = response.streamIsActive;

			StreamProtocol = response.streamProtocol;

			StreamProductId = response.streamProductId;

			WatchdogLr = response.watchdogLr;

			WatchdogPc = response.watchdogPc;

			AppHardfaultLr = response.appHardfaultLr;

			AppHardfaultPc = response.appHardfaultPc;

			LlCoreR0 = response.llCoreR0;

			LlCoreR1 = response.llCoreR1;

			LlCoreR2 = response.llCoreR2;

			LlCoreR3 = response.llCoreR3;

			LlCoreSp = response.llCoreSp;

			LlCoreLr = response.llCoreLr;

			LlCorePc = response.llCorePc;

			LlCorePsr = response.llCorePsr;

			EccErrorCount = response.eccErrorCount;

			EccCorrectionCount = response.eccCorrectionCount;

			EccFirstEventAddress = response.eccFirstEventAddress;

			EccStoredCount = response.eccStoredCount;

			MfiFault = response.mfiFault;

			BleFaultLogCrc = response.bleFaultLogCrc;

			// The checks run after every property is set. Most use bounds equal to the full range
			// of the property's type.
			StandbyPreventAllowed.ThrowIfOutOfBounds(nameof(StandbyPreventAllowed), uint.MinValue, uint.MaxValue);

			StandbyPreventRequest.ThrowIfOutOfBounds(nameof(StandbyPreventRequest), uint.MinValue, uint.MaxValue);

			StandbyAllowAllowed.ThrowIfOutOfBounds(nameof(StandbyAllowAllowed), uint.MinValue, uint.MaxValue);

			StandbyAllowRequesst.ThrowIfOutOfBounds(nameof(StandbyAllowRequesst), uint.MinValue, uint.MaxValue);

			Location.ThrowIfOutOfBounds(nameof(Location), uint.MinValue, uint.MaxValue);

			ResetStatus.ThrowIfOutOfBounds(nameof(ResetStatus), byte.MinValue, byte.MaxValue);

			WatchdogResetCount.ThrowIfOutOfBounds(nameof(WatchdogResetCount), uint.MinValue, uint.MaxValue);

			BodResetCount.ThrowIfOutOfBounds(nameof(BodResetCount), uint.MinValue, uint.MaxValue);

			AdditionalArg1.ThrowIfOutOfBounds(nameof(AdditionalArg1), byte.MinValue, byte.MaxValue);

			AdditionalArg2.ThrowIfOutOfBounds(nameof(AdditionalArg2), byte.MinValue, byte.MaxValue);

			// StreamProtocol and StreamProductId are the only properties with narrower bounds. The
			// limits 0–7 and 0–15 match the 3-bit and 4-bit fields they are unpacked from.
			StreamProtocol.ThrowIfOutOfBounds(nameof(StreamProtocol), (byte)0, (byte)7);

			StreamProductId.ThrowIfOutOfBounds(nameof(StreamProductId), (byte)0, (byte)15);

			WatchdogLr.ThrowIfOutOfBounds(nameof(WatchdogLr), uint.MinValue, uint.MaxValue);

			WatchdogPc.ThrowIfOutOfBounds(nameof(WatchdogPc), uint.MinValue, uint.MaxValue);

			AppHardfaultLr.ThrowIfOutOfBounds(nameof(AppHardfaultLr), uint.MinValue, uint.MaxValue);

			AppHardfaultPc.ThrowIfOutOfBounds(nameof(AppHardfaultPc), uint.MinValue, uint.MaxValue);

			LlCoreR0.ThrowIfOutOfBounds(nameof(LlCoreR0), uint.MinValue, uint.MaxValue);

			LlCoreR1.ThrowIfOutOfBounds(nameof(LlCoreR1), uint.MinValue, uint.MaxValue);

			LlCoreR2.ThrowIfOutOfBounds(nameof(LlCoreR2), uint.MinValue, uint.MaxValue);

			LlCoreR3.ThrowIfOutOfBounds(nameof(LlCoreR3), uint.MinValue, uint.MaxValue);

			LlCoreSp.ThrowIfOutOfBounds(nameof(LlCoreSp), uint.MinValue, uint.MaxValue);

			LlCoreLr.ThrowIfOutOfBounds(nameof(LlCoreLr), uint.MinValue, uint.MaxValue);

			LlCorePc.ThrowIfOutOfBounds(nameof(LlCorePc), uint.MinValue, uint.MaxValue);

			LlCorePsr.ThrowIfOutOfBounds(nameof(LlCorePsr), uint.MinValue, uint.MaxValue);

			EccErrorCount.ThrowIfOutOfBounds(nameof(EccErrorCount), uint.MinValue, uint.MaxValue);

			EccCorrectionCount.ThrowIfOutOfBounds(nameof(EccCorrectionCount), uint.MinValue, uint.MaxValue);

			EccFirstEventAddress.ThrowIfOutOfBounds(nameof(EccFirstEventAddress), uint.MinValue, uint.MaxValue);

			EccStoredCount.ThrowIfOutOfBounds(nameof(EccStoredCount), uint.MinValue, uint.MaxValue);

			MfiFault.ThrowIfOutOfBounds(nameof(MfiFault), uint.MinValue, uint.MaxValue);

			BleFaultLogCrc.ThrowIfOutOfBounds(nameof(BleFaultLogCrc), ushort.MinValue, ushort.MaxValue);
		}

		/// <summary>
		/// Header value from the decoded bytes. It is not checked against the number of fields that
		/// were actually read.
		/// </summary>
		public uint LengthRead { get; }

		/// <summary>
		/// Format version that ToBytes writes and FromBytes requires. A record carrying any other
		/// value is rejected.
		/// </summary>
		public static uint Version { get ; } = 9;

		public uint StandbyPreventAllowed { get; }

		public uint StandbyPreventRequest { get; }

		public uint StandbyAllowAllowed { get; }

		public uint StandbyAllowRequesst { get; }

		public string Filename { get; }

		public uint Location { get; }

		public byte ResetStatus { get; }

		public uint WatchdogResetCount { get; }

		public uint BodResetCount { get; }

		public byte AdditionalArg1 { get; }

		public byte AdditionalArg2 { get; }

		public bool StreamIsActive { get; }

		public byte StreamProtocol { get; }

		public byte StreamProductId { get; }

		public uint WatchdogLr { get; }

		public uint WatchdogPc { get; }

		public uint AppHardfaultLr { get; }

		public uint AppHardfaultPc { get; }

		public uint LlCoreR0 { get; }

		public uint LlCoreR1 { get; }

		public uint LlCoreR2 { get; }

		public uint LlCoreR3 { get; }

		public uint LlCoreSp { get; }

		public uint LlCoreLr { get; }

		public uint LlCorePc { get; }

		public uint LlCorePsr { get; }

		public uint EccErrorCount { get; }

		public uint EccCorrectionCount { get; }

		public uint EccFirstEventAddress { get; }

		public uint EccStoredCount { get; }

		public uint MfiFault { get; }

		public ushort BleFaultLogCrc { get; }

		/// <summary>
		/// Writes the fields in the exact order and widths that FromBytes reads them. The header is
		/// fixed at 0x6e (110) whatever the arguments are, because every field has a fixed width.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter")]
		public static IReadOnlyList<byte> ToBytes(uint standbyPreventAllowed, uint standbyPreventRequest, uint standbyAllowAllowed, uint standbyAllowRequesst, string filename, uint location, byte resetStatus, uint watchdogResetCount, uint bodResetCount, byte additionalArg1, byte additionalArg2, bool streamIsActive, byte streamProtocol, byte streamProductId, uint watchdogLr, uint watchdogPc, uint appHardfaultLr, uint appHardfaultPc, uint llCoreR0, uint llCoreR1, uint llCoreR2, uint llCoreR3, uint llCoreSp, uint llCoreLr, uint llCorePc, uint llCorePsr, uint eccErrorCount, uint eccCorrectionCount, uint eccFirstEventAddress, uint eccStoredCount, uint mfiFault, ushort bleFaultLogCrc) {
			var bytes = new List<byte>();
			uint length = 0x6e;

			// 110 is the count of bytes after this 3-byte header: 4 for the version plus 106 for
			// the fields, so the record is 113 bytes.
			bytes.AddRange(((uint)length).ToBigEndianBytes(3));
			// Written as 4 bytes to match the GetUInt32 read at offset 3 in FromBytes.
			bytes.AddRange(((int)9).ToBigEndianBytes(4));
			bytes.AddRange(((uint)standbyPreventAllowed).ToBigEndianBytes(4));
			bytes.AddRange(((uint)standbyPreventRequest).ToBigEndianBytes(4));
			bytes.AddRange(((uint)standbyAllowAllowed).ToBigEndianBytes(4));
			bytes.AddRange(((uint)standbyAllowRequesst).ToBigEndianBytes(4));
			// A null or empty filename contributes no bytes before the result is fitted to the
			// 4-byte slot that FromBytes reads at offset 23.
			var filenameBytes = new List<byte>();
			if (!string.IsNullOrEmpty(filename)) { filenameBytes.AddRange(Encoding.UTF8.GetBytes(filename)); }
			bytes.AddRange(filenameBytes.TakeAndEnsureLength(4));

			bytes.AddRange(((uint)location).ToBigEndianBytes(4));

			bytes.AddRange(((byte)resetStatus).ToBigEndianBytes(1));

			bytes.AddRange(((uint)watchdogResetCount).ToBigEndianBytes(4));

			bytes.AddRange(((uint)bodResetCount).ToBigEndianBytes(4));

			bytes.AddRange(((byte)additionalArg1).ToBigEndianBytes(1));

			bytes.AddRange(((byte)additionalArg2).ToBigEndianBytes(1));

			// Packs three values into one byte: bit 0 is streamIsActive, bits 1–3 are
			// streamProtocol and bits 4–7 are streamProductId. For example, active with protocol 5
			// and product 3 gives 1 | 10 | 48 = 59 (0x3B).
			byte controlByte0xEEEAdf5a = 0;
			if (streamIsActive) { controlByte0xEEEAdf5a |= 0b1; }
			controlByte0xEEEAdf5a |= (byte)(streamProtocol << 1);
			controlByte0xEEEAdf5a |= (byte)(streamProductId << 4);
			bytes.Add(controlByte0xEEEAdf5a);

			bytes.AddRange(((uint)watchdogLr).ToBigEndianBytes(4));

			bytes.AddRange(((uint)watchdogPc).ToBigEndianBytes(4));

			bytes.AddRange(((uint)appHardfaultLr).ToBigEndianBytes(4));

			bytes.AddRange(((uint)appHardfaultPc).ToBigEndianBytes(4));

			bytes.AddRange(((uint)llCoreR0).ToBigEndianBytes(4));

			bytes.AddRange(((uint)llCoreR1).ToBigEndianBytes(4));

			bytes.AddRange(((uint)llCoreR2).ToBigEndianBytes(4));

			bytes.AddRange(((uint)llCoreR3).ToBigEndianBytes(4));

			bytes.AddRange(((uint)llCoreSp).ToBigEndianBytes(4));

			bytes.AddRange(((uint)llCoreLr).ToBigEndianBytes(4));

			bytes.AddRange(((uint)llCorePc).ToBigEndianBytes(4));

			bytes.AddRange(((uint)llCorePsr).ToBigEndianBytes(4));

			bytes.AddRange(((uint)eccErrorCount).ToBigEndianBytes(4));

			bytes.AddRange(((uint)eccCorrectionCount).ToBigEndianBytes(4));

			bytes.AddRange(((uint)eccFirstEventAddress).ToBigEndianBytes(4));

			bytes.AddRange(((uint)eccStoredCount).ToBigEndianBytes(4));

			bytes.AddRange(((uint)mfiFault).ToBigEndianBytes(4));

			bytes.AddRange(((ushort)bleFaultLogCrc).ToBigEndianBytes(2));
			if (bytes.Count < 3) { bytes.AddRange(new byte[3 - bytes.Count]); }
			return bytes;
		}

		/// <summary>
		/// Reads fields by absolute offset from the segment start. Each field is guarded by its own
		/// end offset, so a shorter input gives default values for the trailing fields instead of
		/// throwing.
		/// </summary>
		public static (uint lengthRead, uint standbyPreventAllowed, uint standbyPreventRequest, uint standbyAllowAllowed, uint standbyAllowRequesst, string filename, uint location, byte resetStatus, uint watchdogResetCount, uint bodResetCount, byte additionalArg1, byte additionalArg2, bool streamIsActive, byte streamProtocol, byte streamProductId, uint watchdogLr, uint watchdogPc, uint appHardfaultLr, uint appHardfaultPc, uint llCoreR0, uint llCoreR1, uint llCoreR2, uint llCoreR3, uint llCoreSp, uint llCoreLr, uint llCorePc, uint llCorePsr, uint eccErrorCount, uint eccCorrectionCount, uint eccFirstEventAddress, uint eccStoredCount, uint mfiFault, ushort bleFaultLogCrc) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
			// The 3 header bytes are the only part that is strictly required before any reading
			// starts.
			if (bytes.Count < (0x3)) { throw new ArgumentOutOfRangeException($"bytes", $"Data contains less than the minimum number of bytes for AfsReadBleFaultLogV1"); }
			uint length = bytes.GetUInt24(0, isBigEndian: true);
			// The size check compares against length + 1, not the full length + 3. With a header
			// of 110, 111 bytes pass, and the value at 111–112 (which needs 113 bytes) then comes
			// back as 0.
			if (length < 0 || bytes.Count < length + 1) { throw new ArgumentOutOfRangeException("bytes", "The aid returned insufficient data for AfsReadBleFaultLogV1"); }
			var version = bytes.GetUInt32(3, isBigEndian: true);
			// A version mismatch throws a protocol exception, which is distinct from the
			// ArgumentOutOfRangeException thrown for too little data.
			if (version != Version) { throw new PiccoloProtocolCommandException("Unexpected version value"); }
			// Pattern for every field below: the threshold is the field's end offset. Here 11
			// bytes are needed to read offsets 7–10; anything shorter yields 0.
			uint standbyPreventAllowed = bytes.Count < 11 ? default : bytes.GetUInt32(7, isBigEndian: true);

			uint standbyPreventRequest = bytes.Count < 15 ? default : bytes.GetUInt32(11, isBigEndian: true);

			uint standbyAllowAllowed = bytes.Count < 19 ? default : bytes.GetUInt32(15, isBigEndian: true);

			uint standbyAllowRequesst = bytes.Count < 23 ? default : bytes.GetUInt32(19, isBigEndian: true);

			// The filename slot has no length guard. Skip and Take return whatever exists among
			// offsets 23–26, and UTF-8 decoding keeps any zero bytes as characters.
			var tmpFilename = bytes.Skip(23).Take(4).ToArray();
			string filename = Encoding.UTF8.GetString(tmpFilename);
			uint location = bytes.Count < 31 ? default : bytes.GetUInt32(27, isBigEndian: true);

			// Single-byte fields are read straight from the backing array, so the segment's Offset
			// has to be added by hand.
			byte resetStatus = bytes.Count < 32 ? default : bytes.Array[bytes.Offset + 31];

			uint watchdogResetCount = bytes.Count < 36 ? default : bytes.GetUInt32(32, isBigEndian: true);

			uint bodResetCount = bytes.Count < 40 ? default : bytes.GetUInt32(36, isBigEndian: true);

			byte additionalArg1 = bytes.Count < 41 ? default : bytes.Array[bytes.Offset + 40];

			byte additionalArg2 = bytes.Count < 42 ? default : bytes.Array[bytes.Offset + 41];

			// Reverses the packing in ToBytes. For 0x3B: 0x3B & 1 gives true, (0x3B & 0x0E) >> 1
			// gives 5, and (0x3B & 0xF0) >> 4 gives 3. All three fall back to default when byte 42
			// is absent.
			var tmpStreamIsActive = bytes.Count < 43 ? default : ((bytes.Array[bytes.Offset + 42] & 0x1) != default);
			var tmpStreamProtocol = bytes.Count < 43 ? default : (byte)(((byte)(bytes.Array[bytes.Offset + 42] & 0xe)) >> 1);
			var tmpStreamProductId = bytes.Count < 43 ? default : (byte)(((byte)(bytes.Array[bytes.Offset + 42] & 0xf0)) >> 4);

			uint watchdogLr = bytes.Count < 47 ? default : bytes.GetUInt32(43, isBigEndian: true);

			uint watchdogPc = bytes.Count < 51 ? default : bytes.GetUInt32(47, isBigEndian: true);

			uint appHardfaultLr = bytes.Count < 55 ? default : bytes.GetUInt32(51, isBigEndian: true);

			uint appHardfaultPc = bytes.Count < 59 ? default : bytes.GetUInt32(55, isBigEndian: true);

			uint llCoreR0 = bytes.Count < 63 ? default : bytes.GetUInt32(59, isBigEndian: true);

			uint llCoreR1 = bytes.Count < 67 ? default : bytes.GetUInt32(63, isBigEndian: true);

			uint llCoreR2 = bytes.Count < 71 ? default : bytes.GetUInt32(67, isBigEndian: true);

			uint llCoreR3 = bytes.Count < 75 ? default : bytes.GetUInt32(71, isBigEndian: true);

			uint llCoreSp = bytes.Count < 79 ? default : bytes.GetUInt32(75, isBigEndian: true);

			uint llCoreLr = bytes.Count < 83 ? default : bytes.GetUInt32(79, isBigEndian: true);

			uint llCorePc = bytes.Count < 87 ? default : bytes.GetUInt32(83, isBigEndian: true);

			uint llCorePsr = bytes.Count < 91 ? default : bytes.GetUInt32(87, isBigEndian: true);

			uint eccErrorCount = bytes.Count < 95 ? default : bytes.GetUInt32(91, isBigEndian: true);

			uint eccCorrectionCount = bytes.Count < 99 ? default : bytes.GetUInt32(95, isBigEndian: true);

			uint eccFirstEventAddress = bytes.Count < 103 ? default : bytes.GetUInt32(99, isBigEndian: true);

			uint eccStoredCount = bytes.Count < 107 ? default : bytes.GetUInt32(103, isBigEndian: true);

			uint mfiFault = bytes.Count < 111 ? default : bytes.GetUInt32(107, isBigEndian: true);

			// The last field is 2 bytes at offsets 111–112, which ends the 113-byte layout.
			ushort bleFaultLogCrc = bytes.Count < 113 ? default : bytes.GetUInt16(111, isBigEndian: true);

			// The record is taken to span the header plus the declared length. With 120 bytes and
			// a header of 110, the remainder starts at 113 and holds 7 bytes. With exactly 113
			// bytes it is the shared empty array.
			remainingBytes = bytes.Count > Math.Max(3, length + 3) ? bytes.Skip((int)Math.Max(3, length + 3)) : EmptyByteArray;

			// By this point the version has already been checked, so lengthRead is always the
			// header value.
			return (version == Version ? length : default, standbyPreventAllowed, standbyPreventRequest, standbyAllowAllowed, standbyAllowRequesst, filename, location, resetStatus, watchdogResetCount, bodResetCount, additionalArg1, additionalArg2, tmpStreamIsActive, tmpStreamProtocol, tmpStreamProductId, watchdogLr, watchdogPc, appHardfaultLr, appHardfaultPc, llCoreR0, llCoreR1, llCoreR2, llCoreR3, llCoreSp, llCoreLr, llCorePc, llCorePsr, eccErrorCount, eccCorrectionCount, eccFirstEventAddress, eccStoredCount, mfiFault, bleFaultLogCrc);
		}

		/// <summary>
		/// Lists every property in declaration order, including the static Version. It ends with
		/// the consumed byte count and a space-separated hex dump of _rawBytes.
		/// </summary>
		public override string ToString() {
			var toStringBuilder = new StringBuilder("AfsReadBleFaultLogV1FaultLogV3Response(");

			toStringBuilder.Append($"LengthRead: {LengthRead}");

			toStringBuilder.Append($", Version: {Version}");

			toStringBuilder.Append($", StandbyPreventAllowed: {StandbyPreventAllowed}");

			toStringBuilder.Append($", StandbyPreventRequest: {StandbyPreventRequest}");

			toStringBuilder.Append($", StandbyAllowAllowed: {StandbyAllowAllowed}");

			toStringBuilder.Append($", StandbyAllowRequesst: {StandbyAllowRequesst}");

			// Uses string concatenation instead of interpolation, so a Filename holding zero
			// characters is appended exactly as decoded.
			toStringBuilder.Append($", Filename: " + Filename);

			toStringBuilder.Append($", Location: {Location}");

			toStringBuilder.Append($", ResetStatus: {ResetStatus}");

			toStringBuilder.Append($", WatchdogResetCount: {WatchdogResetCount}");

			toStringBuilder.Append($", BodResetCount: {BodResetCount}");

			toStringBuilder.Append($", AdditionalArg1: {AdditionalArg1}");

			toStringBuilder.Append($", AdditionalArg2: {AdditionalArg2}");

			toStringBuilder.Append($", StreamIsActive: {StreamIsActive}");

			toStringBuilder.Append($", StreamProtocol: {StreamProtocol}");

			toStringBuilder.Append($", StreamProductId: {StreamProductId}");

			toStringBuilder.Append($", WatchdogLr: {WatchdogLr}");

			toStringBuilder.Append($", WatchdogPc: {WatchdogPc}");

			toStringBuilder.Append($", AppHardfaultLr: {AppHardfaultLr}");

			toStringBuilder.Append($", AppHardfaultPc: {AppHardfaultPc}");

			toStringBuilder.Append($", LlCoreR0: {LlCoreR0}");

			toStringBuilder.Append($", LlCoreR1: {LlCoreR1}");

			toStringBuilder.Append($", LlCoreR2: {LlCoreR2}");

			toStringBuilder.Append($", LlCoreR3: {LlCoreR3}");

			toStringBuilder.Append($", LlCoreSp: {LlCoreSp}");

			toStringBuilder.Append($", LlCoreLr: {LlCoreLr}");

			toStringBuilder.Append($", LlCorePc: {LlCorePc}");

			toStringBuilder.Append($", LlCorePsr: {LlCorePsr}");

			toStringBuilder.Append($", EccErrorCount: {EccErrorCount}");

			toStringBuilder.Append($", EccCorrectionCount: {EccCorrectionCount}");

			toStringBuilder.Append($", EccFirstEventAddress: {EccFirstEventAddress}");

			toStringBuilder.Append($", EccStoredCount: {EccStoredCount}");

			toStringBuilder.Append($", MfiFault: {MfiFault}");

			toStringBuilder.Append($", BleFaultLogCrc: {BleFaultLogCrc}");

			toStringBuilder.Append($", ResponseBytes: [{ _rawBytes.Count }] {_rawBytes.ToHexString(" ")}");

			toStringBuilder.Append(")");
			return toStringBuilder.ToString();
		}

		/// <summary>
		/// Returns the consumed slice itself. An ArraySegment views the caller's array rather than
		/// copying it, so later writes to that array show up here.
		/// </summary>
		public IReadOnlyList<byte> GetBytes() {
			return _rawBytes;
		}

	}

}

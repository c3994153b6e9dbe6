/*
 * Reads and writes one fixed 18-byte frame whose first byte is 13 and which carries a DFU id, a
 * block CRC, a source address and a 16-bit CRC. The constructor checks and decodes a segment
 * through FromBytes, keeps the segment for GetBytes and exposes the decoded fields. ToBytes builds
 * the same layout from values, and ArrayFromBytes cuts a buffer into consecutive 18-byte frames.
 * Of the As* methods, only the end-NVM-block-copy views return a non-null result, so a caller
 * holding a general frame reference can find this kind by testing for null.
 */
using System;
using System.Text;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{

	public class AfsReadDfuPackageV1EndNvmBlockCopyFrame : IAfsReadDfuPackageV1EndNvmBlockCopyFrame
	{
		/// <summary>
		/// Kept as the caller passed it, without copying or trimming, so GetBytes returns a view
		/// over the caller's array that includes any bytes past the 18 that were parsed.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		/// <summary>
		/// This value is fixed for the class. FromBytes checks the wire value 13 directly and does
		/// not read it from this enum.
		/// </summary>
		public DfuControlParcelsV1 ControlByte { get; } =
			DfuControlParcelsV1.EndNvmBlockCopy;


		public AfsReadDfuPackageV1EndNvmBlockCopyFrame(ArraySegment<byte> rawBytes)
		{
			// Parsing runs before any field is assigned, so a wrong first byte throws
			// PiccoloProtocolCommandException and no half-filled frame is built.
			var parsedFields = FromBytes(rawBytes);

			_rawBytes = rawBytes;
			DfuId = parsedFields.DfuId;
			BlockCrc = parsedFields.BlockCrc;
			SourceAddress = parsedFields.SourceAddress;
			Crc = parsedFields.Crc;

			PiccoloProtocolExtensions.ThrowIfOutOfBounds(DfuId, nameof(DfuId), uint.MinValue, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(BlockCrc, nameof(BlockCrc), uint.MinValue, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(SourceAddress, nameof(SourceAddress), uint.MinValue, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
		}

		public uint DfuId { get; }

		public uint BlockCrc { get; }

		public uint SourceAddress { get; }

		public ushort Crc { get; }


		/// <summary>
		/// Layout: byte 0 is 13, bytes 1-4 hold dfuId, 5-8 blockCrc, 9-12 sourceAddress, 13-15 are
		/// zero and 16-17 hold crc, each value big-endian. FromBytes reads at the same offsets, so
		/// the two methods must change together.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(uint dfuId, uint blockCrc, uint sourceAddress, ushort crc)
		{
			var result = new List<byte>();

			result.AddRange(13.ToBigEndianBytes(1));
			result.AddRange(dfuId.ToBigEndianBytes(4));
			result.AddRange(blockCrc.ToBigEndianBytes(4));
			result.AddRange(sourceAddress.ToBigEndianBytes(4));
			// Three zero bytes fill offsets 13-15 so that the CRC lands at offset 16, where
			// FromBytes reads it.
			result.AddRange(new byte[3]);
			result.AddRange(crc.ToBigEndianBytes(2));

			// Pads with zeros up to the fixed 18-byte frame length if the fields above came out
			// shorter.
			if (result.Count < 18)
			{
				result.AddRange(new byte[18 - result.Count]);
			}

			return result;
		}

		/// <exception cref="PiccoloProtocolCommandException"><paramref name="bytes"/> is invalid</exception>
		public static (uint DfuId, uint BlockCrc, uint SourceAddress, ushort Crc) FromBytes(ArraySegment<byte> bytes)
		{
			// Only the first byte is validated. The zero bytes at 13-15 are never read or checked.
			if (bytes.Array[bytes.Offset] != 13)
			{
				throw new PiccoloProtocolCommandException("Unexpected controlByte value");
			}
			var dfuId = bytes.GetUInt32(1, true);
			var blockCrc = bytes.GetUInt32(5, true);
			var sourceAddress = bytes.GetUInt32(9, true);
			var crc = bytes.GetUInt16(16, true);
			return (dfuId, blockCrc, sourceAddress, crc);
		}

		/// <summary>
		/// The result length is bytes.Count / 18, so a 40-byte input yields 2 frames and drops its
		/// last 4 bytes, and an input under 18 bytes gives an empty array. Each frame is built over
		/// a slice of the same backing array. A chunk with a wrong first byte throws out of this
		/// method.
		/// </summary>
		public static IAfsReadDfuPackageV1EndNvmBlockCopyFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
		{
			var result = new AfsReadDfuPackageV1EndNvmBlockCopyFrame[bytes.Count / 18];
			var index = 0;

			for (var i = 0; i < bytes.Count; i += 18)
			{
				// Stops before a trailing partial chunk, which keeps index inside the array sized
				// by integer division.
				if (bytes.Count - i < 18)
				{
					break;
				}
				result[index++] = new AfsReadDfuPackageV1EndNvmBlockCopyFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 18));
			}

			return result;
		}

		/// <summary>
		/// Compares only the control value and the decoded fields. Two frames that differ in the
		/// unused bytes at 13-15, or in raw segment length, still compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			if (!(obj is AfsReadDfuPackageV1EndNvmBlockCopyFrame other))
			{
				return false;
			}
			return
				ControlByte.Equals(other.ControlByte)
				&& DfuId.Equals(other.DfuId)
				&& BlockCrc.Equals(other.BlockCrc)
				&& SourceAddress.Equals(other.SourceAddress)
				&& Crc.Equals(other.Crc)
			;
		}

		/// <summary>
		/// Each field's hash is multiplied by 397 and XORed in. Only the fields that Equals
		/// compares are used, so equal frames get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = 0;

				hashCode = hashCode ^ ControlByte.GetHashCode() * 397;
				hashCode = hashCode ^ DfuId.GetHashCode() * 397;
				hashCode = hashCode ^ BlockCrc.GetHashCode() * 397;
				hashCode = hashCode ^ SourceAddress.GetHashCode() * 397;
				hashCode = hashCode ^ Crc.GetHashCode() * 397;

				return hashCode;
			}
		}

		public override string ToString()
		{
			var result = new StringBuilder("AfsReadDfuPackageV1EndNvmBlockCopyFrame(");
			result.Append($"ControlByte: {ControlByte}");
			result.Append($", DfuId: {DfuId}");
			result.Append($", BlockCrc: {BlockCrc}");
			result.Append($", SourceAddress: {SourceAddress}");
			result.Append($", Crc: {Crc}");
			result.Append(")");
			return result.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// Returns this for its own kind and null for every other frame kind, so callers test for
		/// null instead of casting.
		/// </summary>
		public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame() => this;

		public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame() => null;

		public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame() => null;

		public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame() => null;

		public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame() => null;

		public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame() => null;

		public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame() => null;

		public IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame() => null;

		public IAfsReadDfuPackageV1BookmarkFrame AsBookmarkFrame() => null;

		public IAfsReadDfuPackageV1DfuPackageFrame AsDfuPackageFrame() => null;

		public IAfsReadDfuPackageV1EmptyFrame AsEmptyFrame() => null;

		public IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame() => null;

		public IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame() => null;

		public IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame() => null;

		public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame() => null;

		public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame() => null;

		public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame() => null;

		/// <summary>
		/// The base-frame views follow the same pattern: only the end-NVM-block-copy base view
		/// returns this.
		/// </summary>
		public IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame AsEndNvmBlockCopyBaseFrame() => this;

		public IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame() => null;

		public IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame() => null;

		public IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame() => null;

		public IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame() => null;

		public IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame() => null;

		public IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame() => null;

		public IAfsReadDfuPackageV1BeginScriptPackageBaseFrame AsBeginScriptPackageBaseFrame() => null;

		public IAfsReadDfuPackageV1BookmarkBaseFrame AsBookmarkBaseFrame() => null;

		public IAfsReadDfuPackageV1DfuPackageBaseFrame AsDfuPackageBaseFrame() => null;

		public IAfsReadDfuPackageV1EmptyBaseFrame AsEmptyBaseFrame() => null;

		public IAfsReadDfuPackageV1EndFileBaseFrame AsEndFileBaseFrame() => null;

		public IAfsReadDfuPackageV1EndImagePackageBaseFrame AsEndImagePackageBaseFrame() => null;

		public IAfsReadDfuPackageV1EndNvmBlockBaseFrame AsEndNvmBlockBaseFrame() => null;

		public IAfsReadDfuPackageV1EndNvmBlockDiffBaseFrame AsEndNvmBlockDiffBaseFrame() => null;

		public IAfsReadDfuPackageV1EndScriptBaseFrame AsEndScriptBaseFrame() => null;

		public IAfsReadDfuPackageV1EndScriptPackageBaseFrame AsEndScriptPackageBaseFrame() => null;

	}
}

/*
 * Models one fixed 18-byte frame that starts with byte 14 and holds a DFU id, a block CRC and a
 * 16-bit CRC. Construction validates and decodes a segment with FromBytes, stores the segment for
 * GetBytes and sets the three fields. ToBytes encodes values into the same layout, and
 * ArrayFromBytes splits a buffer into 18-byte frames. Among the As* views, only the
 * end-NVM-block-diff ones return this; every other view returns null.
 */
using System;
using System.Text;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{

	public class AfsReadDfuPackageV1EndNvmBlockDiffFrame : IAfsReadDfuPackageV1EndNvmBlockDiffFrame
	{
		/// <summary>
		/// Stored without copying, so later changes to the underlying array show through GetBytes
		/// but not through the properties already decoded.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		/// <summary>
		/// Constant for this class. FromBytes checks the raw byte 14 itself rather than this enum
		/// value.
		/// </summary>
		public DfuControlParcelsV1 ControlByte { get; } =
			DfuControlParcelsV1.EndNvmBlockDiff;


		public AfsReadDfuPackageV1EndNvmBlockDiffFrame(ArraySegment<byte> rawBytes)
		{
			// Runs first so that a bad first byte throws before any field is set.
			var parsedFields = FromBytes(rawBytes);

			_rawBytes = rawBytes;
			DfuId = parsedFields.DfuId;
			BlockCrc = parsedFields.BlockCrc;
			Crc = parsedFields.Crc;

			PiccoloProtocolExtensions.ThrowIfOutOfBounds(DfuId, nameof(DfuId), uint.MinValue, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(BlockCrc, nameof(BlockCrc), uint.MinValue, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Crc, nameof(Crc), ushort.MinValue, ushort.MaxValue);
		}

		public uint DfuId { get; }

		public uint BlockCrc { get; }

		public ushort Crc { get; }


		/// <summary>
		/// Byte 0 is 14, bytes 1-4 hold dfuId, 5-8 blockCrc, 9-15 are seven zero bytes and 16-17
		/// hold crc, big-endian. FromBytes must keep the same offsets.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(uint dfuId, uint blockCrc, ushort crc)
		{
			var result = new List<byte>();

			result.AddRange(14.ToBigEndianBytes(1));
			result.AddRange(dfuId.ToBigEndianBytes(4));
			result.AddRange(blockCrc.ToBigEndianBytes(4));
			// Seven zero bytes cover offsets 9-15 so that the CRC starts at 16, matching where
			// FromBytes reads it.
			result.AddRange(new byte[7]);
			result.AddRange(crc.ToBigEndianBytes(2));

			// Keeps the 18-byte frame length by zero-filling any shortfall.
			if (result.Count < 18)
			{
				result.AddRange(new byte[18 - result.Count]);
			}

			return result;
		}

		/// <exception cref="PiccoloProtocolCommandException"><paramref name="bytes"/> is invalid</exception>
		public static (uint DfuId, uint BlockCrc, ushort Crc) FromBytes(ArraySegment<byte> bytes)
		{
			// Reads the first byte straight from the backing array at Offset. Bytes 9-15 are
			// skipped rather than checked.
			if (bytes.Array[bytes.Offset] != 14)
			{
				throw new PiccoloProtocolCommandException("Unexpected controlByte value");
			}
			var dfuId = bytes.GetUInt32(1, true);
			var blockCrc = bytes.GetUInt32(5, true);
			var crc = bytes.GetUInt16(16, true);
			return (dfuId, blockCrc, crc);
		}

		/// <summary>
		/// The frame count is bytes.Count / 18: 36 bytes give 2 frames, and 50 bytes also give 2,
		/// with 14 bytes left over and ignored. Each frame is a slice of the same backing array. A
		/// bad control byte in any chunk aborts the whole call with an exception.
		/// </summary>
		public static IAfsReadDfuPackageV1EndNvmBlockDiffFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
		{
			var result = new AfsReadDfuPackageV1EndNvmBlockDiffFrame[bytes.Count / 18];
			var index = 0;

			for (var i = 0; i < bytes.Count; i += 18)
			{
				// Ends the loop at a partial tail so index never runs past the array length.
				if (bytes.Count - i < 18)
				{
					break;
				}
				result[index++] = new AfsReadDfuPackageV1EndNvmBlockDiffFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 18));
			}

			return result;
		}

		/// <summary>
		/// Equality uses only the decoded values. The raw segment and its padding bytes are
		/// ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			if (!(obj is AfsReadDfuPackageV1EndNvmBlockDiffFrame other))
			{
				return false;
			}
			return
				ControlByte.Equals(other.ControlByte)
				&& DfuId.Equals(other.DfuId)
				&& BlockCrc.Equals(other.BlockCrc)
				&& Crc.Equals(other.Crc)
			;
		}

		/// <summary>
		/// Uses the same multiply-by-397-and-XOR scheme over exactly the fields Equals compares, so
		/// equal frames hash equally.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = 0;

				hashCode = hashCode ^ ControlByte.GetHashCode() * 397;
				hashCode = hashCode ^ DfuId.GetHashCode() * 397;
				hashCode = hashCode ^ BlockCrc.GetHashCode() * 397;
				hashCode = hashCode ^ Crc.GetHashCode() * 397;

				return hashCode;
			}
		}

		public override string ToString()
		{
			var result = new StringBuilder("AfsReadDfuPackageV1EndNvmBlockDiffFrame(");
			result.Append($"ControlByte: {ControlByte}");
			result.Append($", DfuId: {DfuId}");
			result.Append($", BlockCrc: {BlockCrc}");
			result.Append($", Crc: {Crc}");
			result.Append(")");
			return result.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// A type-test view that returns this for its own kind and null for every other kind.
		/// </summary>
		public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame() => this;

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

		public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame() => null;

		public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame() => null;

		public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame() => null;

		/// <summary>
		/// The base-frame counterpart, where again only the end-NVM-block-diff view returns this.
		/// </summary>
		public IAfsReadDfuPackageV1EndNvmBlockDiffBaseFrame AsEndNvmBlockDiffBaseFrame() => this;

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

		public IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame AsEndNvmBlockCopyBaseFrame() => null;

		public IAfsReadDfuPackageV1EndScriptBaseFrame AsEndScriptBaseFrame() => null;

		public IAfsReadDfuPackageV1EndScriptPackageBaseFrame AsEndScriptPackageBaseFrame() => null;

	}
}

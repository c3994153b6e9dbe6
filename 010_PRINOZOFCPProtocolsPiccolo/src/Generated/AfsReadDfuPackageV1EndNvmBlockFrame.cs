/*
 * Decodes and encodes one fixed 18-byte frame whose first byte is 5 and which holds a DFU id, a
 * block CRC and a 16-bit CRC. The constructor runs FromBytes on a segment, keeps that segment for
 * GetBytes and exposes the decoded fields. ToBytes writes the same layout from values, and
 * ArrayFromBytes slices a buffer into 18-byte frames. Apart from its leading byte, the layout
 * matches the end-NVM-block-diff frame, so the first byte alone tells the two apart.
 */
using System;
using System.Text;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{

	public class AfsReadDfuPackageV1EndNvmBlockFrame : IAfsReadDfuPackageV1EndNvmBlockFrame
	{
		/// <summary>
		/// The caller's segment, held uncopied and untrimmed. GetBytes hands it back as is,
		/// including any length beyond 18.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		/// <summary>
		/// Fixed for this class. The numeric check against 5 happens in FromBytes, not through this
		/// enum.
		/// </summary>
		public DfuControlParcelsV1 ControlByte { get; } =
			DfuControlParcelsV1.EndNvmBlock;


		public AfsReadDfuPackageV1EndNvmBlockFrame(ArraySegment<byte> rawBytes)
		{
			// Decoding comes before assignment, so an input with the wrong first byte throws and
			// leaves no object.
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
		/// Writes byte 0 as 5, then dfuId at 1-4 and blockCrc at 5-8, zeros at 9-15 and crc at
		/// 16-17, each big-endian. These offsets mirror FromBytes, and changing one requires
		/// changing the other.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(uint dfuId, uint blockCrc, ushort crc)
		{
			var result = new List<byte>();

			result.AddRange(5.ToBigEndianBytes(1));
			result.AddRange(dfuId.ToBigEndianBytes(4));
			result.AddRange(blockCrc.ToBigEndianBytes(4));
			// The seven zero bytes put the CRC at offset 16. Removing them would shift it to
			// offset 9 and break FromBytes.
			result.AddRange(new byte[7]);
			result.AddRange(crc.ToBigEndianBytes(2));

			// Zero-fills up to the fixed 18-byte length if the written fields fall short.
			if (result.Count < 18)
			{
				result.AddRange(new byte[18 - result.Count]);
			}

			return result;
		}

		/// <exception cref="PiccoloProtocolCommandException"><paramref name="bytes"/> is invalid</exception>
		public static (uint DfuId, uint BlockCrc, ushort Crc) FromBytes(ArraySegment<byte> bytes)
		{
			// A first byte other than 5, such as the 14 of an end-NVM-block-diff frame, is
			// rejected here with PiccoloProtocolCommandException.
			if (bytes.Array[bytes.Offset] != 5)
			{
				throw new PiccoloProtocolCommandException("Unexpected controlByte value");
			}
			var dfuId = bytes.GetUInt32(1, true);
			var blockCrc = bytes.GetUInt32(5, true);
			var crc = bytes.GetUInt16(16, true);
			return (dfuId, blockCrc, crc);
		}

		/// <summary>
		/// Allocates bytes.Count / 18 slots: 18 bytes give 1 frame, 17 bytes give none, and 54
		/// bytes give 3. Each frame views its own 18-byte slice of the shared array, and any chunk
		/// that fails parsing throws out of the whole call.
		/// </summary>
		public static IAfsReadDfuPackageV1EndNvmBlockFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
		{
			var result = new AfsReadDfuPackageV1EndNvmBlockFrame[bytes.Count / 18];
			var index = 0;

			for (var i = 0; i < bytes.Count; i += 18)
			{
				// Leaves out a trailing chunk shorter than 18 bytes, which the array length
				// already excludes.
				if (bytes.Count - i < 18)
				{
					break;
				}
				result[index++] = new AfsReadDfuPackageV1EndNvmBlockFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 18));
			}

			return result;
		}

		/// <summary>
		/// Equal when the control value, DfuId, BlockCrc and Crc match. Padding bytes and the size
		/// of the raw segment play no part.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			if (!(obj is AfsReadDfuPackageV1EndNvmBlockFrame other))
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
		/// Combines the same fields that Equals compares, each multiplied by 397 and XORed, keeping
		/// hashes consistent with equality.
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
			var result = new StringBuilder("AfsReadDfuPackageV1EndNvmBlockFrame(");
			result.Append($"ControlByte: {ControlByte}");
			result.Append($", DfuId: {DfuId}");
			result.Append($", BlockCrc: {BlockCrc}");
			result.Append($", Crc: {Crc}");
			result.Append(")");
			return result.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// Returns this as the view for its own kind. Every other kind-specific view below returns
		/// null.
		/// </summary>
		public IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame() => this;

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

		public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame() => null;

		public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame() => null;

		public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame() => null;

		public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame() => null;

		/// <summary>
		/// Base-frame view for its own kind. Every other base view returns null.
		/// </summary>
		public IAfsReadDfuPackageV1EndNvmBlockBaseFrame AsEndNvmBlockBaseFrame() => this;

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

		public IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame AsEndNvmBlockCopyBaseFrame() => null;

		public IAfsReadDfuPackageV1EndNvmBlockDiffBaseFrame AsEndNvmBlockDiffBaseFrame() => null;

		public IAfsReadDfuPackageV1EndScriptBaseFrame AsEndScriptBaseFrame() => null;

		public IAfsReadDfuPackageV1EndScriptPackageBaseFrame AsEndScriptPackageBaseFrame() => null;

	}
}

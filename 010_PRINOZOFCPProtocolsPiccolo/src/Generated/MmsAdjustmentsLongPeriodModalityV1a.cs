/*
 * Decodes and encodes one adjustments record whose first byte must equal the AdjustmentsLongPeriod
 * identifier. After that byte come a two-byte length, two packed flag bytes, a sequence number, a
 * timestamp, a valid-frame count and a run of frame bytes. The constructor passes its segment to
 * FromBytes and stores each decoded field in a read-only property. It keeps the slice the record
 * covers and returns the rest through remainingBytes, so a caller can pass that to the next
 * record's parse. ToBytes is the static inverse over the same offsets, and ToString and GetBytes
 * report what was parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using JetBrains.Annotations;
#nullable enable
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
internal class MmsAdjustmentsLongPeriodModalityV1a: IMmsAdjustmentsLongPeriodModalityV1a, IMmsBaseModalityV1
{
    public MmsAdjustmentsLongPeriodModalityV1a(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        var (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes)) = FromBytes(rawBytes, out remainingBytes);
        // The kept view ends where remainingBytes begins, so input at offset 0 with remaining
        // bytes at offset 17 keeps 17 bytes. With nothing left over, the whole input is kept, even
        // when it is shorter than the declared length.
        _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
        Length = length;
        LastAvailableRecord = lastAvailableRecord;
        RecordToFollow = recordToFollow;
        Interrupted = interrupted;
        RequestId = requestId;
        FirstFrameAfterPowerup = firstFrameAfterPowerup;
        DataVolatile = dataVolatile;
        BootCount = bootCount;
        SequenceNumber = sequenceNumber;
        Timestamp = timestamp;
        NumberOfValidFrames = numberOfValidFrames;
        FrameBytes = frameBytes;
        
        // These bounds match the field widths: RequestId and BootCount come from five-bit fields,
        // so they top out at 31, and the others span their whole types.
        RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 31);
        BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 31);
        SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0, UInt32.MaxValue);
        Timestamp.ThrowIfOutOfBounds(nameof(Timestamp), 0, UInt32.MaxValue);
        NumberOfValidFrames.ThrowIfOutOfBounds(nameof(NumberOfValidFrames), 0, UInt16.MaxValue);
    }
        
    public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdjustmentsLongPeriod;
    public ushort Length { get; }
    public bool LastAvailableRecord { get; }
    public bool RecordToFollow { get; }
    public bool Interrupted { get; }
    public byte RequestId { get; }
    public bool FirstFrameAfterPowerup { get; }
    public bool DataVolatile { get; }
    public byte BootCount { get; }
    public uint SequenceNumber { get; }
    public uint Timestamp { get; }
    public ushort NumberOfValidFrames { get; }
    public IReadOnlyList<byte> FrameBytes { get; }
    
    [NotNull]
    public static IReadOnlyList<byte> ToBytes(
        bool lastAvailableRecord,
        bool recordToFollow,
        bool interrupted,
        byte requestId,
        bool firstFrameAfterPowerup,
        bool dataVolatile,
        byte bootCount,
        uint sequenceNumber,
        uint timestamp,
        ushort numberOfValidFrames,
        [NotNull] IReadOnlyList<byte> frameBytes)
    {
        // Layout: byte 0 is CmdId and bytes 1–2 are the length. Byte 3 holds three flags with
        // requestId in bits 3–7. Byte 4 holds two flags with bootCount from bit 2. Then come the
        // two four-byte integers, the two-byte frame count and the frames, at the offsets
        // FromBytes reads.
        var bytes = new List<byte>();
        bytes.AddRange(((int)CmdId).ToBigEndianBytes(1));
        var length = (ushort)(12 + frameBytes.Count);
        bytes.AddRange(length.ToBigEndianBytes(2));
        var currentByte = (byte)0;
        if (lastAvailableRecord) currentByte |= 1 << 0;
        if (recordToFollow) currentByte |= 1 << 1;
        if (interrupted) currentByte |= 1 << 2;
        // The cast to byte drops anything shifted past bit 7, so only the low five bits of
        // requestId survive. For example, requestId 5 with interrupted set gives 0x28 | 0x04 =
        // 0x2C.
        currentByte |= (byte)(requestId << 3);
        bytes.Add(currentByte);
        currentByte = 0;
        if (firstFrameAfterPowerup) currentByte |= 1 << 0;
        if (dataVolatile) currentByte |= 1 << 1;
        // FromBytes reads only bits 2–6 of this byte (mask 0x7c). A bootCount from 32 to 63 sets
        // bit 7, which is not read back, and higher bits fall off in the cast.
        currentByte |= (byte)(bootCount << 2);
        bytes.Add(currentByte);
        bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
        bytes.AddRange(timestamp.ToBigEndianBytes(4));
        bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
        bytes.AddRange(frameBytes);
        if(bytes.Count < 3)
            bytes.AddRange(new byte[3 - bytes.Count]);
        return bytes;
    }

    public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, (byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList
        <
            byte> FrameBytes)
        ) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        // Only the command byte and the length are required. Each later field reads as 0 or false
        // when the segment ends before its own bytes, so a three-byte input yields all flags
        // false.
        if (bytes.Count < 3)
            throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdjustmentsLongPeriodModalityV1a");
        if (bytes.Array[bytes.Offset] != (int)CmdId)
            throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
        var length = bytes.GetUInt16(1);
        var lastAvailableRecord = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0);
        var recordToFollow = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 1)) != 0);
        var interrupted = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 2)) != 0);
        // The mask works out to 0xFF - 1 - 0 - 3 = 0xFB, and the shift drops bits 0–2 anyway, so
        // requestId is bits 3–7. For 0x2D: 0x2D & 0xFB = 0x29, and shifting right by 3 gives 5,
        // with lastAvailableRecord and interrupted true.
        var requestId = bytes.Count < 4
            ? (byte) 0
            : (byte)((bytes.Array[bytes.Offset + 3] & (0xff -((1 << 1) - 1) - ((1 << 0) - 1) - ((1 << 2) - 1))) >> 3);
        var firstFrameAfterPowerup = (bytes.Count >= 5) && ((bytes.Array[bytes.Offset + 4] & (1 << 0)) != 0);
        var dataVolatile = (bytes.Count >= 5) && ((bytes.Array[bytes.Offset + 4] & (1 << 1)) != 0);
        // Bits 2–6 give a value from 0 to 31, and bit 7 is ignored. For 0x8D: 0x8D & 0x7C = 0x0C,
        // shifted right by 2 gives 3, and firstFrameAfterPowerup is true.
        var bootCount = bytes.Count < 5
            ? (byte) 0
            : (byte)((bytes.Array[bytes.Offset + 4] & 0x7c) >> 2);
        var sequenceNumber = bytes.Count < 9 ? 0 : bytes.GetUInt32(5);
        var timestamp = bytes.Count < 13 ? 0 : bytes.GetUInt32(9);
        var numberOfValidFrames = bytes.Count < 15 ? (ushort) 0 : bytes.GetUInt16(13);
        // The frame slice follows the declared length, cut at the segment's end. It starts at
        // offset 15, right after the 12-byte fixed part and the 3-byte header. A length of 12 or
        // less gives an empty list.
        var frameCount = Math.Min(length - 12, bytes.Count - 15);
        var frameBytes = frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameCount);
        // The next record starts length + 3 bytes in, past the header. For example, length 14 with
        // 20 input bytes gives frameCount = min(2, 5) = 2 and leaves the last 3 bytes. With 17 or
        // fewer input bytes nothing is left.
        remainingBytes = bytes.Count > length + (2+1) ? bytes.Skip(length + (2+1)) : PiccoloProtocolExtensions.EmptyByteArray;
        return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
    }

    public override string ToString() => ToString(true);
    public string ToString(bool includeFrames)
    {
        var sb = new StringBuilder(nameof(MmsAdjustmentsLongPeriodModalityV1a) +"(");
        sb.Append($"Length: {Length}");
        sb.Append($", LastAvailableRecord: {LastAvailableRecord}");
        sb.Append($", RecordToFollow: {RecordToFollow}");
        sb.Append($", Interrupted: {Interrupted}");
        sb.Append($", RequestId: {RequestId}");
        sb.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
        sb.Append($", DataVolatile: {DataVolatile}");
        sb.Append($", BootCount: {BootCount}");
        sb.Append($", SequenceNumber: {SequenceNumber}");
        sb.Append($", Timestamp: {Timestamp}");
        sb.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
        if (includeFrames)
        {
            sb.Append($", FrameBytes: {FrameBytes.Count}");
            for (var i = 0; i < FrameBytes.Count; ++i)
                sb.Append(" 0x"+FrameBytes[i].ToString("X2"));
        }
        sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
        sb.Append(")");
        return sb.ToString();
    }
    
    [NotNull]
    public IReadOnlyList<byte> GetBytes() => _rawBytes;

    private readonly ArraySegment<byte> _rawBytes;
}
}

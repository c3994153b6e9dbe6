/*
 * Handles one adjustments record whose first byte must match the AdjustmentsShortPeriod
 * identifier. It uses a fixed 15-byte prefix followed by a variable run of frame bytes.
 * Construction runs FromBytes, which checks the command byte, unpacks the flag bytes and integers
 * at fixed offsets, and splits the input at the declared length. The constructor then fills the
 * properties, keeps the covered slice for GetBytes and ToString, and returns the leftover bytes
 * for the next parse. ToBytes writes the same layout, so its output fed back through FromBytes
 * gives the same fields when every value fits its bit width.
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
internal class MmsAdjustmentsShortPeriodModalityV1a: IMmsAdjustmentsShortPeriodModalityV1a, IMmsBaseModalityV1
{
    public MmsAdjustmentsShortPeriodModalityV1a(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        var (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes)) = FromBytes(rawBytes, out remainingBytes);
        // When bytes follow the record, the kept view is cut where they begin. Otherwise the whole
        // input stays, even if it is shorter than the declared length.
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
        
        // The five-bit fields give 0 to 31 for RequestId and BootCount, and the other fields are
        // checked over their full type ranges.
        RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 31);
        BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 31);
        SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0, UInt32.MaxValue);
        Timestamp.ThrowIfOutOfBounds(nameof(Timestamp), 0, UInt32.MaxValue);
        NumberOfValidFrames.ThrowIfOutOfBounds(nameof(NumberOfValidFrames), 0, UInt16.MaxValue);
    }
        
    /// <summary>
    /// This is the same identifier MmsAdjustmentsShortPeriodModalityV1 uses with the same layout,
    /// so the first byte alone does not tell these two record classes apart.
    /// </summary>
    public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdjustmentsShortPeriod;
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
        var bytes = new List<byte>();
        bytes.AddRange(((int)CmdId).ToBigEndianBytes(1));
        // Length counts the 12 fixed bytes plus the frames, so an empty frameBytes gives 12. More
        // than 65523 frame bytes wrap the ushort.
        var length = (ushort)(12 + frameBytes.Count);
        bytes.AddRange(length.ToBigEndianBytes(2));
        var currentByte = (byte)0;
        if (lastAvailableRecord) currentByte |= 1 << 0;
        if (recordToFollow) currentByte |= 1 << 1;
        if (interrupted) currentByte |= 1 << 2;
        // The shift by 3 leaves bits 0–2 free for the flags above. The byte cast drops requestId
        // bits past the fifth, so 33 is written as 1.
        currentByte |= (byte)(requestId << 3);
        bytes.Add(currentByte);
        currentByte = 0;
        if (firstFrameAfterPowerup) currentByte |= 1 << 0;
        if (dataVolatile) currentByte |= 1 << 1;
        // bootCount starts at bit 2. Bit 7 is set by values of 32 to 63, but FromBytes masks it
        // out, so those values read back as bootCount - 32.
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
        // Any segment of three or more bytes passes this check. Later fields missing from a short
        // segment decode as 0 or false.
        if (bytes.Count < 3)
            throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdjustmentsShortPeriodModalityV1a");
        if (bytes.Array[bytes.Offset] != (int)CmdId)
            throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
        var length = bytes.GetUInt16(1);
        var lastAvailableRecord = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0);
        var recordToFollow = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 1)) != 0);
        var interrupted = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 2)) != 0);
        // The mask equals 0xFB. Since the shift discards bits 0–2 anyway, the result is the top
        // five bits. For example, 0x1B gives requestId 3 with lastAvailableRecord and
        // recordToFollow true and interrupted false.
        var requestId = bytes.Count < 4
            ? (byte) 0
            : (byte)((bytes.Array[bytes.Offset + 3] & (0xff -((1 << 1) - 1) - ((1 << 0) - 1) - ((1 << 2) - 1))) >> 3);
        var firstFrameAfterPowerup = (bytes.Count >= 5) && ((bytes.Array[bytes.Offset + 4] & (1 << 0)) != 0);
        var dataVolatile = (bytes.Count >= 5) && ((bytes.Array[bytes.Offset + 4] & (1 << 1)) != 0);
        // Only bits 2–6 count. For example, 0xFF gives bootCount 31 with both flags true, and bit
        // 7 is dropped.
        var bootCount = bytes.Count < 5
            ? (byte) 0
            : (byte)((bytes.Array[bytes.Offset + 4] & 0x7c) >> 2);
        var sequenceNumber = bytes.Count < 9 ? 0 : bytes.GetUInt32(5);
        var timestamp = bytes.Count < 13 ? 0 : bytes.GetUInt32(9);
        var numberOfValidFrames = bytes.Count < 15 ? (ushort) 0 : bytes.GetUInt16(13);
        // Frames start at offset 15 and run for length - 12 bytes, cut at the segment's end, as a
        // view over the input array. They are empty when length is 12 or less.
        var frameCount = Math.Min(length - 12, bytes.Count - 15);
        var frameBytes = frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameCount);
        // The record ends length + 3 bytes into the segment. For example, length 13 with 16 input
        // bytes gives 1 frame byte and no leftover, because 16 is not greater than 16.
        remainingBytes = bytes.Count > length + (2+1) ? bytes.Skip(length + (2+1)) : PiccoloProtocolExtensions.EmptyByteArray;
        return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
    }

    public override string ToString() => ToString(true);
    /// <summary>
    /// With includeFrames false the frame list is skipped, but the kept bytes are still dumped in
    /// hex, frames included.
    /// </summary>
    public string ToString(bool includeFrames)
    {
        var sb = new StringBuilder(nameof(MmsAdjustmentsShortPeriodModalityV1a) +"(");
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

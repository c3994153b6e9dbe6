/*
 * Reads and writes one adjustments record tagged with the AdjustmentsShortPeriod identifier. Its
 * layout has a 3-byte header of command byte and length, then 12 fixed bytes of flags and
 * counters, then the frame bytes. FromBytes does all the decoding and also finds where the record
 * ends in the input. The constructor copies those results into read-only properties, keeps the
 * record's slice and hands back the leftover segment for the next parse. ToBytes builds the same
 * layout from separate arguments, and ToString prints every field plus a hex dump of the kept
 * bytes.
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
/// <summary>
/// FrameBytes, when not empty, and the bytes behind GetBytes are segments over the caller's array,
/// not copies, so later writes to that array show through them.
/// </summary>
internal class MmsAdjustmentsShortPeriodModalityV1: IMmsAdjustmentsShortPeriodModalityV1, IMmsBaseModalityV1
{
    public MmsAdjustmentsShortPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
    {
        var (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes)) = FromBytes(rawBytes, out remainingBytes);
        // The kept slice runs from the input's start to where the leftover begins. When nothing is
        // left over, the whole input is kept.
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
        
        // The fixed field widths already cap RequestId and BootCount at 31, and the other limits
        // are the full ranges of their types.
        RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 31);
        BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 31);
        SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), 0, UInt32.MaxValue);
        Timestamp.ThrowIfOutOfBounds(nameof(Timestamp), 0, UInt32.MaxValue);
        NumberOfValidFrames.ThrowIfOutOfBounds(nameof(NumberOfValidFrames), 0, UInt16.MaxValue);
    }
        
    /// <summary>
    /// MmsAdjustmentsShortPeriodModalityV1a uses the same identifier and the same layout, so either
    /// class's FromBytes accepts the other's records.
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
        // Length counts every byte after the 3-byte header, so 4 frame bytes give 16. The ushort
        // cast wraps once frameBytes holds more than 65523 bytes.
        var length = (ushort)(12 + frameBytes.Count);
        bytes.AddRange(length.ToBigEndianBytes(2));
        var currentByte = (byte)0;
        if (lastAvailableRecord) currentByte |= 1 << 0;
        if (recordToFollow) currentByte |= 1 << 1;
        if (interrupted) currentByte |= 1 << 2;
        // requestId takes bits 3–7, and the byte cast keeps only its low five bits.
        currentByte |= (byte)(requestId << 3);
        bytes.Add(currentByte);
        currentByte = 0;
        if (firstFrameAfterPowerup) currentByte |= 1 << 0;
        if (dataVolatile) currentByte |= 1 << 1;
        // bootCount is shifted into bits 2 and up. FromBytes reads back only bits 2–6, so values
        // of 32 and more do not round-trip.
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
        // Past these three bytes nothing is required. Fields whose bytes are missing come out as 0
        // or false rather than throwing.
        if (bytes.Count < 3)
            throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdjustmentsShortPeriodModalityV1");
        if (bytes.Array[bytes.Offset] != (int)CmdId)
            throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
        var length = bytes.GetUInt16(1);
        var lastAvailableRecord = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0);
        var recordToFollow = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 1)) != 0);
        var interrupted = (bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & (1 << 2)) != 0);
        // The mask evaluates to 0xFB, and after the shift only bits 3–7 remain, giving 0 to 31.
        // For example, 0xF8 gives requestId 31 with all three flags false.
        var requestId = bytes.Count < 4
            ? (byte) 0
            : (byte)((bytes.Array[bytes.Offset + 3] & (0xff -((1 << 1) - 1) - ((1 << 0) - 1) - ((1 << 2) - 1))) >> 3);
        var firstFrameAfterPowerup = (bytes.Count >= 5) && ((bytes.Array[bytes.Offset + 4] & (1 << 0)) != 0);
        var dataVolatile = (bytes.Count >= 5) && ((bytes.Array[bytes.Offset + 4] & (1 << 1)) != 0);
        // Mask 0x7C takes bits 2–6. For example, 0x7E gives bootCount 31 with dataVolatile true
        // and firstFrameAfterPowerup false.
        var bootCount = bytes.Count < 5
            ? (byte) 0
            : (byte)((bytes.Array[bytes.Offset + 4] & 0x7c) >> 2);
        var sequenceNumber = bytes.Count < 9 ? 0 : bytes.GetUInt32(5);
        var timestamp = bytes.Count < 13 ? 0 : bytes.GetUInt32(9);
        var numberOfValidFrames = bytes.Count < 15 ? (ushort) 0 : bytes.GetUInt16(13);
        // The frame bytes are a view over the same array. Their size comes from the declared
        // length, cut at the segment's end, starting at offset 15. A length of 12 or less means
        // no frames.
        var frameCount = Math.Min(length - 12, bytes.Count - 15);
        var frameBytes = frameCount <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, frameCount);
        // The record spans length + 3 bytes, and anything beyond that is returned as the leftover.
        // For example, length 12 with 18 input bytes gives no frames and leaves 3 bytes.
        remainingBytes = bytes.Count > length + (2+1) ? bytes.Skip(length + (2+1)) : PiccoloProtocolExtensions.EmptyByteArray;
        return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
    }

    public override string ToString() => ToString(true);
    /// <summary>
    /// Passing false omits the frame list, but the hex dump of the kept bytes still shows the
    /// frames.
    /// </summary>
    public string ToString(bool includeFrames)
    {
        var sb = new StringBuilder(nameof(MmsAdjustmentsShortPeriodModalityV1) +"(");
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

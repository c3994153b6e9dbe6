/*
 * Decodes and encodes a test-modality record. The layout is: modality id byte, two-byte length,
 * two packed flag bytes, 32-bit sequence number, 32-bit timestamp, 16-bit valid-frame count, then
 * one byte per frame. The constructor calls FromBytes, which checks the minimum size and modality
 * id, unpacks the bit fields, checks that the declared length is present, and hands the frame
 * bytes to MmsTestModalityV1Frame.ArrayFromBytes. When more data follows, only this record's bytes
 * are kept for GetBytes and ToString. ToBytes writes the same layout and computes the length as 12
 * plus the frame count.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;

    internal class MmsTestModalityV1 : IMmsTestModalityV1, IMmsBaseModalityV1
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// The decoded tuple nests the body fields (boot count through frames) inside the header
        /// fields; any exception from FromBytes propagates before a field is assigned.
        /// </summary>
        public MmsTestModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, (byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsTestModalityV1Frame> frame) args) = FromBytes(rawBytes, out remainingBytes);

            // when there are remaining bytes, we only want to keep the raw bytes of the command
            _rawBytes                  = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            LastAvailableRecord    = lastAvailableRecord;
            RecordToFollow         = recordToFollow;
            Interrupted            = interrupted;
            RequestId              = requestId;
            FirstFrameAfterPowerup = firstFrameAfterPowerup;
            DataVolatile           = dataVolatile;
            Length                 = length;


            BootCount = args.bootCount;

            SequenceNumber = args.sequenceNumber;

            Timestamp = args.timestamp;

            NumberOfValidFrames = args.numberOfValidFrames;

            Frame = args.frame;


            // FromBytes masks RequestId and BootCount to five bits each, so their 0–31 checks hold
            // for decoded data, and the other three checks span the full range of their types.
            RequestId.ThrowIfOutOfBounds("RequestId", (byte)0, (byte)31);
            BootCount.ThrowIfOutOfBounds("BootCount", (byte)0, (byte)31);
            SequenceNumber.ThrowIfOutOfBounds("SequenceNumber", uint.MinValue, uint.MaxValue);
            Timestamp.ThrowIfOutOfBounds("Timestamp", uint.MinValue, uint.MaxValue);
            NumberOfValidFrames.ThrowIfOutOfBounds("NumberOfValidFrames", ushort.MinValue, ushort.MaxValue);
        }


        /// <summary>
        /// Holds the decoded length of the record.
        /// </summary>
        public ushort Length { get; }

        // Multimodal header 

        public bool LastAvailableRecord { get; }

        public bool RecordToFollow { get; }

        public bool Interrupted { get; }

        public byte RequestId { get; }

        public bool FirstFrameAfterPowerup { get; }

        public bool DataVolatile { get; }

        /// <summary>
        /// This is the first byte of every record; FromBytes rejects any other value with
        /// PiccoloProtocolCommandException.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.Test;


        public byte BootCount { get; }

        public uint SequenceNumber { get; }

        public uint Timestamp { get; }

        public ushort NumberOfValidFrames { get; }

        public IReadOnlyList<IMmsTestModalityV1Frame> Frame { get; }


        /// <summary>
        /// The length covers everything after the three-byte header: two flag bytes + 4 + 4 + 2 =
        /// 12, plus one byte per frame. For example, 3 frames give length 15 and 18 bytes in total.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsTestModalityV1Frame> frame)
        {
            var bytes = new List<byte>();

            // cmd id
            bytes.AddRange(((int)CmdId).ToBigEndianBytes(1));

            // length (computed)
            ushort lengthTmp = (ushort)(12 + frame.Count);
            bytes.AddRange(lengthTmp.ToBigEndianBytes(2));

            // lastAvailableRecord
            byte lastAvailableRecordTmp = 0x00;            
            // First flag byte: bit 0 last available record, bit 1 record to follow, bit 2
            // interrupted, bits 3–7 request id. Only the low five bits of requestId survive the
            // shift into a byte.
            if (lastAvailableRecord ) lastAvailableRecordTmp |= 0x01;
            
            // recordToFollow
            if (recordToFollow ) lastAvailableRecordTmp |= 0x02;
            
            // interrupted
            if (interrupted ) lastAvailableRecordTmp |= 0x04;
            
            // requestId
            lastAvailableRecordTmp |= (byte)(requestId << 3);
            
            bytes.Add(lastAvailableRecordTmp);           

            // firstFrameAfterPowerup
            byte firstFrameAfterPowerupTmp = 0x00;            
            // Second flag byte: bit 0 first frame after power-up, bit 1 data volatile, boot count
            // from bit 2 upward. The decoder reads only bits 2–6 as boot count.
            if (firstFrameAfterPowerup ) firstFrameAfterPowerupTmp |= 0x01;
            
            // dataVolatile
            if (dataVolatile ) firstFrameAfterPowerupTmp |= 0x02;
            
            // bootCount
            firstFrameAfterPowerupTmp |= (byte)(bootCount << 2);
            
            bytes.Add(firstFrameAfterPowerupTmp);           

            // sequenceNumber
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));

            // timestamp
            bytes.AddRange(timestamp.ToBigEndianBytes(4));

            // numberOfValidFrames
            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));

            // frame
            foreach (var item in frame)
            {
                bytes.AddRange(MmsTestModalityV1Frame.ToBytes(item.Count));
            }
            // Pads to the three-byte minimum that FromBytes requires.
            if (bytes.Count < 3)
            {
                bytes.AddRange(new byte[3 - bytes.Count]);
            }


            return bytes;
        }

        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, (byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<IMmsTestModalityV1Frame> Frame)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Three bytes are needed for the modality id and the two-byte length; every later
            // field is optional in the checks below.
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsTestModalityV1");
            }

            if (bytes.Array[bytes.Offset] != (byte)CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Read from offsets 1–2, where ToBytes writes its big-endian length.
            var lengthTmp = bytes.GetUInt16(1, true);

            // Each field past the end of the data decodes as false or zero instead of throwing. A
            // record whose length is 12 or less therefore decodes from as few as 3 bytes.
            var lastAvailableRecordTmp = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] >> 0) & 0x01) > 0;

            var recordToFollowTmp = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] >> 1) & 0x01) > 0;

            var interruptedTmp = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] >> 2) & 0x01) > 0;

            var requestIdTmp = bytes.Count < 4 ? (byte)0x0 : (byte)(((bytes.Array[bytes.Offset + 3] >> 3) & 0x1F));

            var firstFrameAfterPowerupTmp = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] >> 0) & 0x01) > 0;

            var dataVolatileTmp = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] >> 1) & 0x01) > 0;

            var bootCountTmp = bytes.Count < 5 ? (byte)0x0 : (byte)(((bytes.Array[bytes.Offset + 4] >> 2) & 0x1F));

            // The sequence number sits at offsets 5–8, the timestamp at 9–12 and the valid-frame
            // count at 13–14.
            var sequenceNumberTmp = bytes.Count < 9 ? 0x0U : bytes.GetUInt32(5, true);

            var timestampTmp = bytes.Count < 13 ? 0x0U : bytes.GetUInt32(9, true);

            var numberOfValidFramesTmp = bytes.Count < 15 ? (ushort)0x0 : bytes.GetUInt16(13, true);

            // The length is checked against the data only when frames are declared; for example,
            // length 15 needs 18 bytes.
            if (lengthTmp > 12 && bytes.Count < lengthTmp + 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the declared length for MmsTestModalityV1");
            }
            // Frame bytes start at offset 15 and span length − 12 bytes; length 15 gives three
            // one-byte frames at offsets 15–17, and length 12 or less gives none.
            var frameTmp = MmsTestModalityV1Frame.ArrayFromBytes(lengthTmp - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, lengthTmp - 12));
            
            // The next record starts at length + 3, after the modality id and length bytes.
            remainingBytes = bytes.Count > lengthTmp + 3 ? bytes.Skip(lengthTmp + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (lengthTmp, lastAvailableRecordTmp, recordToFollowTmp, interruptedTmp, requestIdTmp, firstFrameAfterPowerupTmp, dataVolatileTmp, (bootCountTmp, sequenceNumberTmp, timestampTmp, numberOfValidFramesTmp, frameTmp));
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Passing false leaves out the per-frame listing, which otherwise puts each frame on its
        /// own line.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder(nameof(MmsTestModalityV1) + "(");
            sb.Append($"{"Length"}: {Length}");
            sb.Append($", {"LastAvailableRecord"}: {LastAvailableRecord}");
            sb.Append($", {"RecordToFollow"}: {RecordToFollow}");
            sb.Append($", {"Interrupted"}: {Interrupted}");
            sb.Append($", {"RequestId"}: {RequestId}");
            sb.Append($", {"FirstFrameAfterPowerup"}: {FirstFrameAfterPowerup}");
            sb.Append($", {"DataVolatile"}: {DataVolatile}");
            sb.Append($", {"BootCount"}: {BootCount}");
            sb.Append($", {"SequenceNumber"}: {SequenceNumber}");
            sb.Append($", {"Timestamp"}: {Timestamp}");
            sb.Append($", {"NumberOfValidFrames"}: {NumberOfValidFrames}");
            if (includeFrames)
            {
                sb.AppendLine($", {"Frame"}: {Frame.Count}");
                for (var i = 0; i < Frame.Count; ++i)
                {
                    sb.Append($"[{i}]: ");
                    sb.AppendLine(Frame[i].ToString());
                }
            }

            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");            
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}

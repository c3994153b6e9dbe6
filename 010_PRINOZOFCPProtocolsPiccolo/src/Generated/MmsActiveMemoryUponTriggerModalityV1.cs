using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // This is a analytic modality message
    internal class MmsActiveMemoryUponTriggerModalityV1 : IMmsActiveMemoryUponTriggerModalityV1
    {
        /// <summary>
        /// Identifier byte that FromBytes expects at offset 0 and ToBytes writes first; any other
        /// first byte makes decoding throw.
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.ActiveMemoryUponTrigger;
        /// <summary>
        /// Covers only this message's bytes within the caller's buffer. It is an ArraySegment over
        /// the caller's array, so later writes to that array change what GetBytes and ToString
        /// report.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        
        // Construction
        public MmsActiveMemoryUponTriggerModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Decoding runs before anything is stored, so malformed input throws before any
            // property is set.
            var values = FromBytes(rawBytes, out remainingBytes);
            // When more data follows, keep only the bytes up to where the remainder starts.
            // Example: 25 input bytes with Length 17 give a 20-byte message and 5 remaining bytes.
            // When nothing follows, the whole input counts as this message.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            
            Length = values.length;
            LastAvailableRecord = values.lastAvailableRecord;
            RecordToFollow = values.recordToFollow;
            Interrupted = values.interrupted;
            RequestId = values.requestId;
            FirstFrameAfterPowerup = values.firstFrameAfterPowerup;
            DataVolatile = values.dataVolatile;
            BootCount = values.bootCount;
            SequenceNumber = values.sequenceNumber;
            Timestamp = values.timestamp;
            NumberOfValidFrames = values.numberOfValidFrames;
            FrameBytes = values.frameBytes;
            
            // The decoder takes RequestId from the top five bits of byte 3, so 0 to 31 is the
            // widest value it can produce.
            RequestId.ThrowIfOutOfBounds(nameof(RequestId), (byte)0, (byte)31);
            // BootCount comes from bits 2 to 6 of byte 4, which also caps it at 31.
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), (byte)0, (byte)31);
            SequenceNumber.ThrowIfOutOfBounds(nameof(SequenceNumber), (uint)0, uint.MaxValue);
            Timestamp.ThrowIfOutOfBounds(nameof(Timestamp), (uint)0, uint.MaxValue);
            NumberOfValidFrames.ThrowIfOutOfBounds(nameof(NumberOfValidFrames), (ushort)0, ushort.MaxValue);
        }

        /// <summary>
        /// Builds a complete message: identifier, 2-byte big-endian Length, two flag bytes,
        /// sequence number, timestamp, valid-frame count, then the frame bytes unchanged.
        /// </summary>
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
            IReadOnlyList<byte> frameBytes)
        {
            var bytes = new List<byte>();
            bytes.AddRange(((int)ModalityIdentifiers.ActiveMemoryUponTrigger).ToBigEndianBytes(1));
            // Twelve counts the metadata after the Length field: 2 flag bytes + 4 sequence + 4
            // timestamp + 2 frame count. Example: 5 frame bytes give Length 17 and 20 bytes in
            // total. The cast wraps if more than 65523 frame bytes are given.
            var length = (ushort) (12 + frameBytes.Count);
            bytes.AddRange(length.ToBigEndianBytes(2));
            byte temp = 0;
            if (lastAvailableRecord) temp |= 0b00000001;
            if (recordToFollow) temp |= 0b00000010;
            if (interrupted) temp |= 0b00000100;
            // RequestId fills bits 3 to 7. The byte cast drops any bits above five, so 33 is
            // written as 1.
            temp |= (byte) (requestId << 3);
            bytes.Add(temp);
            temp = 0;
            if (firstFrameAfterPowerup) temp |= 0b00000001;
            if (dataVolatile) temp |= 0b00000010;
            // BootCount fills bits 2 to 6. A value above 31 sets bit 7, which FromBytes masks out
            // when reading.
            temp |= (byte) (bootCount << 2);
            bytes.Add(temp);
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            bytes.AddRange(timestamp.ToBigEndianBytes(4));
            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            bytes.AddRange(frameBytes);
            if (bytes.Count < 3)
                bytes.AddRange(new byte[(3 - bytes.Count)]);
            return bytes;
        }

        /// <summary>
        /// Fields lying past the end of a short input decode as 0 or false instead of throwing.
        /// Only the 3-byte header is required, plus the whole Length when frame data is announced.
        /// </summary>
        public static (
            ushort length,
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
            IReadOnlyList<byte> frameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for {nameof(MmsActiveMemoryUponTriggerModalityV1)}");
            if (bytes.Array[bytes.Offset] != (byte) ModalityIdentifiers.ActiveMemoryUponTrigger)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            // Bytes 1 and 2 hold Length. This is the count of bytes after the 3-byte header, not
            // the total size of the message.
            var length = bytes.GetUInt16(1);
            var lastAvailableRecord = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0b00000001) > 0;
            var recordToFollow = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0b00000010) > 0;
            var interrupted = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0b00000100) > 0;
            // Mask 0b11111000 and shift by 3 reverse the packing done in ToBytes.
            var requestId = (byte)(bytes.Count < 4 ? 0 : (bytes.Array[bytes.Offset + 3] & 0b11111000) >> 3);
            var firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0b00000001) > 0;
            var dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0b00000010) > 0;
            // Mask 0b01111100 ignores bit 7, so a BootCount written above 31 reads back lower.
            var bootCount =  (byte)(bytes.Count < 5 ? 0 : (bytes.Array[bytes.Offset + 4] & 0b01111100) >> 2);
            var sequenceNumber = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5);
            var timestamp = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9);
            var numberOfValidFrames = bytes.Count < 15 ? (ushort)0 : bytes.GetUInt16(13);
            // The size check only applies when Length announces frame data. With Length 12 or less
            // the input may be shorter than Length + 3 without an error.
            if (length > 12 && bytes.Count < length + 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains fewer bytes than the Length field of {nameof(MmsActiveMemoryUponTriggerModalityV1)} specifies");
            // Frame data starts at offset 15, after the 3 header bytes and the 12 metadata bytes.
            // This is a view into the input array, not a copy.
            var frameBytes = length - 12 <= 0
                    ? PiccoloProtocolExtensions.EmptyByteArray
                    : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12)
                ;
            // Anything after Length + 3 bytes belongs to the next message and goes back to the
            // caller.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length,
                lastAvailableRecord,
                recordToFollow,
                interrupted,
                requestId,
                firstFrameAfterPowerup,
                dataVolatile,
                bootCount,
                sequenceNumber,
                timestamp,
                numberOfValidFrames,
                frameBytes
            );
        }
        
        // Properties
        
        /// <summary>
        /// Length: This field specifies the length of the response following the cmdId field and the Length field, i.e. the metadata fields and the data fields, in bytes.
        /// </summary>
        public ushort Length { get; }
        
        /// <summary>
        /// LastAvailableRecord: This field indicates whether the data in this frame is the last available record from the Data Management. A value of 0 indicates that this is not the end of the Data Management. A value of 1 indicates that this is the last Record stored in the Data Management.
        /// </summary>
        public bool LastAvailableRecord { get; }
        
        /// <summary>
        /// RecordToFollow: This field indicates whether there is a Record in the Data Management following the current Record. A value of 0 indicates that there is a Record following this Record. A value of 1 indicates that there is no Record following this Record in the Data Management. (i.e. this is the last Record stored). If the SS2 has been entered and exited multiple times, then the next Record written to Data Management will result in this bit set to 0 (i.e. there is a Record following this one in the Data Management).
        /// </summary>
        public bool RecordToFollow { get; }
        
        /// <summary>
        /// Interrupted: This field indicates whether the communication with IM was interrupted and, as such, there is more than one Record in the sDMU. - 0: No, this Record has NOT been split into several Records due to communication with IM being interrupted; - 1: Yes, the Record has been split into several Records due to communication with IM being interrupted.
        /// </summary>
        public bool Interrupted { get; }
        
        /// <summary>
        /// RequestId: This field indicates a 5-valued (range: 0 - 31) transfer session ID. It is set to 0 at initial request and incremented by 1 for every request. The highest value of the ID counter is 31, from this point the counter is rolled over to 0.
        /// </summary>
        public byte RequestId { get; }
        /// <summary>
        /// FirstFrameAfterPowerup: This field indicates whether the this frame is the first that was stored after power up. 
        /// - 0: No, this is not the first frame stored after power up; 
        /// - 1: Yes, this is the first frame stored after power up.
        /// </summary>
        public bool FirstFrameAfterPowerup { get; }
        /// <summary>
        /// DataVolatile: This field indicates whether the Record contains Data for Active Memory Modalities coming from an SS2 session that was interrupted due to a SS1 session (which is running in background) having been initiated. In such a situation the SS2 session is not re-started and since the file only contains samples for the previous SS2 session, the last Active Memory Packet does not contain the full SS2 Record. 
        /// - 0: the SS2 session was not interrupted; 
        /// - 1: the SS2 session was interrupted AND when the SS2 session was re-started the Data Management still contained data from the previous session.
        /// </summary>
        public bool DataVolatile { get; }
        /// <summary>
        /// BootCount: This field is a counter incremented on system reboot.
        /// </summary>
        public byte BootCount { get; }
        /// <summary>
        /// SequenceNumber: This field contains the SessionNumber/RecordNumber.
        /// </summary>
        public uint SequenceNumber { get; }
        /// <summary>
        /// Timestamp: This field contains a timestamp.
        /// </summary>
        public uint Timestamp { get; }
        /// <summary>
        /// NumberOfValidFrames: This field provides information about the number of valid Samples Groups in the data field of this frame.
        /// </summary>
        public ushort NumberOfValidFrames { get; }

        public IReadOnlyList<byte> FrameBytes { get; }

        public override string ToString()
        {
            // The default string includes every frame byte, so it can be long.
            return ToString(true);
        }
        
        public string ToString(bool includeFrames)
        {
            var returnString = new StringBuilder($"{nameof(MmsActiveMemoryUponTriggerModalityV1)}(");
            returnString.Append($"{nameof(Length)}: {this.Length}");
            returnString.Append($", {nameof(LastAvailableRecord)}: {this.LastAvailableRecord}");
            returnString.Append($", {nameof(RecordToFollow)}: {this.RecordToFollow}");
            returnString.Append($", {nameof(Interrupted)}: {this.Interrupted}");
            returnString.Append($", {nameof(RequestId)}: {this.RequestId}");
            returnString.Append($", {nameof(FirstFrameAfterPowerup)}: {this.FirstFrameAfterPowerup}");
            returnString.Append($", {nameof(DataVolatile)}: {this.DataVolatile}");
            returnString.Append($", {nameof(BootCount)}: {this.BootCount}");
            returnString.Append($", {nameof(SequenceNumber)}: {this.SequenceNumber}");
            returnString.Append($", {nameof(Timestamp)}: {this.Timestamp}");
            returnString.Append($", {nameof(NumberOfValidFrames)}: {this.NumberOfValidFrames}");
            if (includeFrames)
            {
                returnString.Append($", {nameof(FrameBytes)}: {this.FrameBytes.Count}");
                for (var i = 0; i < FrameBytes.Count; i++)
                {
                    returnString.Append(" 0x" + FrameBytes[i].ToString("X2"));
                }
            }
            // The raw dump is always appended, whatever includeFrames is.
            returnString.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            returnString.Append(")");
            return returnString.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the shared segment over the input array, not a copy.
            return _rawBytes;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

// ReSharper disable All - Don't Recompile Me

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Parses and builds one periodic temperature record. The record has a 3-byte prefix (id 9 and
    /// a big-endian Length), 12 header bytes, and then 7-byte frames.
    /// </summary>
    internal class MmsPeriodicTemperatureModalityV1 : IMmsPeriodicTemperatureModalityV1, IMmsBaseModalityV1
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Creates a new <see cref="MmsPeriodicTemperatureModalityV1"/> instance and validates the values
        /// </summary>
        /// <param name="rawBytes">The raw command bytes that this command was extracted from. This should include the full modality command and not just the subset</param>
        /// <param name="remainingBytes">Any bytes remaining in the raw bytes after this command has been parsed.</param>
        public MmsPeriodicTemperatureModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Parsing runs first because the end of this record is only known once the Length
            // field has been read.
            var temp = FromBytes(rawBytes, out remainingBytes);
            // When another record follows in the buffer, the stored slice is cut where the
            // remaining bytes begin, so GetBytes returns only this record. ArraySegment shares the
            // caller's array and does not copy it.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            Length = temp.length;
            LastAvailableRecord = temp.lastAvailableRecord;
            RecordToFollow = temp.recordToFollow;
            Interrupted = temp.interrupted;
            RequestId = temp.requestId;
            FirstFrameAfterPowerup = temp.firstFrameAfterPowerup;
            DataVolatile = temp.dataVolatile;
            BootCount = temp.bootCount;
            SequenceNumber = temp.sequenceNumber;
            Timestamp = temp.timestamp;
            NumberOfValidFrames = temp.numberOfValidFrames;
            Frame = temp.frame;
            // RequestId and BootCount are 5-bit fields in the flag bytes, so 0x1F is the largest
            // value the header can hold.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, $"{nameof(RequestId)}", 0x00, 0x1F);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, $"{nameof(BootCount)}", 0x00, 0x1F);
            // These checks use each type's full range, so parsed input can never fail them.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, $"{nameof(SequenceNumber)}", 0x00000000, 0xFFFFFFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, $"{nameof(Timestamp)}", 0x00000000, 0xFFFFFFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, $"{nameof(NumberOfValidFrames)}", 0x0000, 0xFFFF);
        }

        /// <summary>
        /// Gets the length of this command in bytes.
        /// Length = Minimum Length (12 bytes) + Frame.Count * 7
        /// </summary>
        public UInt16 Length { get; }

        /// <summary>
        /// Gets the LastAvailableRecord
        /// </summary>
        public bool LastAvailableRecord { get; }

        /// <summary>
        /// Gets the RecordToFollow
        /// </summary>
        public bool RecordToFollow { get; }

        /// <summary>
        /// Gets the Interrupted
        /// </summary>
        public bool Interrupted { get; }

        /// <summary>
        /// Gets the RequestId
        /// </summary>
        public byte RequestId { get; }

        /// <summary>
        /// Gets the FirstFrameAfterPowerup
        /// </summary>
        public bool FirstFrameAfterPowerup { get; }

        /// <summary>
        /// Gets the DataVolatile
        /// </summary>
        public bool DataVolatile { get; }

        /// <summary>
        /// Gets the BootCount
        /// </summary>
        public byte BootCount { get; }

        /// <summary>
        /// Gets the SequenceNumber
        /// </summary>
        public uint SequenceNumber { get; }

        /// <summary>
        /// Gets the Timestamp
        /// </summary>
        public uint Timestamp { get; }

        /// <summary>
        /// Gets the NumberOfValidFrames
        /// </summary>
        public UInt16 NumberOfValidFrames { get; }

        /// <summary>
        /// Gets the Frame
        /// </summary>
        public IReadOnlyList<IMmsPeriodicTemperatureModalityV1Frame> Frame { get; }

        /// <summary>
        /// Gets the command identifier of this modality
        /// </summary>
        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.PeriodicTemperature;

        /// <summary>
        /// Returns the bytes from the current object
        /// </summary>
        /// <param name="lastAvailableRecord">The lastAvailableRecord value</param>
        /// <param name="recordToFollow">The recordToFollow value</param>
        /// <param name="interrupted">The interrupted value</param>
        /// <param name="requestId">The requestId value</param>
        /// <param name="firstFrameAfterPowerup">The firstFrameAfterPowerup value</param>
        /// <param name="dataVolatile">The dataVolatile value</param>
        /// <param name="bootCount">The bootCount value</param>
        /// <param name="sequenceNumber">The sequenceNumber value</param>
        /// <param name="timestamp">The timestamp value</param>
        /// <param name="numberOfValidFrames">The numberOfValidFrames value</param>
        /// <param name="frame">The frame value</param>
        /// <returns>A byte array containing the serialized values</returns>
        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsPeriodicTemperatureModalityV1Frame> frame)
        {
            // Layout: id, Length (2), flags, flags, SequenceNumber (4), Timestamp (4),
            // NumberOfValidFrames (2), then the frames. All multi-byte fields are big-endian.
            var bytes = new List<byte>();
            bytes.AddRange(9.ToBigEndianBytes(1));
            // Length counts everything after the 3-byte prefix: 12 header bytes plus 7 per frame.
            // For example, 2 frames give Length 26 and 29 bytes in total.
            var length = (ushort) (12 + frame.Count * 7);
            bytes.AddRange(length.ToBigEndianBytes(2));
            byte flags = 0x00;
            if (lastAvailableRecord) flags |= 0x01;
            if (recordToFollow) flags |= 0x02;
            if (interrupted) flags |= 0x04;
            // requestId occupies bits 3 to 7, so only values 0 to 31 fit. Higher bits are lost in
            // the byte cast.
            flags |= (byte) (requestId << 3);
            bytes.Add(flags);
            flags = 0x00;
            if (firstFrameAfterPowerup) flags |= 0x01;
            if (dataVolatile) flags |= 0x02;
            // bootCount occupies bits 2 to 6, so only values 0 to 31 fit.
            flags |= (byte) (bootCount << 2);
            bytes.Add(flags);
            bytes.AddRange(sequenceNumber.ToBigEndianBytes(4));
            bytes.AddRange(timestamp.ToBigEndianBytes(4));
            // NumberOfValidFrames is written exactly as given. The frame count that is written
            // comes from frame.Count.
            bytes.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
            foreach (var item in frame)
            {
                bytes.AddRange(MmsPeriodicTemperatureModalityV1Frame.ToBytes(item.InnerTemperature, item.Frame1OuterTemperature, item.Frame1CoreTemperature, item.OutOfRange, item.InnerTemperatureInvalid, item.OuterTemperatureInvalid));
            }
            if (bytes.Count < 12 - 9)
                bytes.AddRange(new byte[12 - 9 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Creates a new <see cref="MmsPeriodicTemperatureModalityV1"/> from the provided data
        /// </summary>
        /// <param name="bytes">The data to extract from. It is expected the data contains a single <see cref="MmsPeriodicTemperatureModalityV1"/> instance</param>
        /// <param name="remainingBytes">Any bytes remaining in the buffer after processing</param>
        /// <returns>The values extracted from the incoming data</returns>
        public static (ushort length, bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsPeriodicTemperatureModalityV1Frame> frame) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the id and Length must be present. Any header field that lies past the end of
            // the data reads as 0 or false.
            if (bytes.Count < 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsPeriodicTemperatureModalityV1");
            if (bytes.Array[bytes.Offset] != 9)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // Length is read from bytes 1 and 2, big-endian. It does not include the 3-byte
            // prefix.
            ushort length = ((IReadOnlyList<byte>) bytes).GetUInt16(1, true);
            bool lastAvailableRecord = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x01) != 0;
            bool recordToFollow = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x02) != 0;
            bool interrupted = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x04) != 0;
            // Masking off the low three flag bits and shifting right by 3 gives bits 3 to 7. For
            // example, 0x2B gives 5.
            byte requestId = bytes.Count < 4 ? (byte) 0 : (byte) ((bytes.Array[bytes.Offset + 3] & ~0x07) >> 3);
            bool firstFrameAfterPowerup = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x01) != 0;
            bool dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x02) != 0;
            // Mask 0x7C keeps bits 2 to 6. Bit 7 is ignored.
            byte bootCount = bytes.Count < 5 ? (byte) 0 : (byte) ((bytes.Array[bytes.Offset + 4] & 0x7C) >> 2);
            uint sequenceNumber = bytes.Count < 5 + 4 ? 0x00000000 : ((IReadOnlyList<byte>) bytes).GetUInt32(5, true);
            uint timestamp = bytes.Count < 5 + 4 + 4 ? 0x00000000 : ((IReadOnlyList<byte>) bytes).GetUInt32(5 + 4, true);
            ushort numberOfValidFrames = bytes.Count < 5 + 4 + 4 + 2 ? (ushort) 0 : ((IReadOnlyList<byte>) bytes).GetUInt16(5 + 4 + 4, true);
            if (length > 12 && bytes.Count < length + 3)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsPeriodicTemperatureModalityV1 specifies");
            // Frames begin at offset 15 (3 + 12). Their count comes from Length, not from
            // NumberOfValidFrames. When Length is 12 or less, there are no frames.
            IMmsPeriodicTemperatureModalityV1Frame[] frame = MmsPeriodicTemperatureModalityV1Frame.ArrayFromBytes(length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 3 + 12, length - 12));
            // The next record starts at Length + 3. When nothing follows it, the remainder is
            // empty.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frame);
        }

        /// <summary>
        /// Gets a formatted string of this instance
        /// </summary>
        /// <returns>A formatted string</returns>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Gets a formatted string of this instance
        /// </summary>
        /// <param name="includeFrames">True to include the individual frame contents, False to exclude the contents</param>
        /// <returns>A formatted string</returns>
        public string ToString(bool includeFrames)
        {
            // The frame list adds one line per frame. Pass false to keep the output on a single
            // line.
            var builder = new StringBuilder("MmsPeriodicTemperatureModalityV1(");
            builder.Append($"Length: {Length}");
            builder.Append($", {nameof(LastAvailableRecord)}: {LastAvailableRecord}");
            builder.Append($", {nameof(RecordToFollow)}: {RecordToFollow}");
            builder.Append($", {nameof(Interrupted)}: {Interrupted}");
            builder.Append($", {nameof(RequestId)}: {RequestId}");
            builder.Append($", {nameof(FirstFrameAfterPowerup)}: {FirstFrameAfterPowerup}");
            builder.Append($", {nameof(DataVolatile)}: {DataVolatile}");
            builder.Append($", {nameof(BootCount)}: {BootCount}");
            builder.Append($", {nameof(SequenceNumber)}: {SequenceNumber}");
            builder.Append($", {nameof(Timestamp)}: {Timestamp}");
            builder.Append($", {nameof(NumberOfValidFrames)}: {NumberOfValidFrames}");
            if (includeFrames)
            {
                builder.AppendLine($", {nameof(Frame)}: {Frame.Count}");
                for (var i = 0; i < Frame.Count; i++)
                {
                    builder.Append($"[{i}]: ");
                    builder.AppendLine(Frame[i].ToString());
                }
            }
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Gets the bytes from this command
        /// </summary>
        /// <returns>A serialized list of bytes from the current command that can be used to rebuild it</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

    /// <summary>
    /// One 7-byte frame: three signed fixed-point temperatures of 2 bytes each, followed by a flag
    /// byte.
    /// </summary>
    internal class MmsPeriodicTemperatureModalityV1Frame : IMmsPeriodicTemperatureModalityV1Frame
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Creates a new <see cref="MmsPeriodicTemperatureModalityV1Frame"/> instance and validates the values
        /// </summary>
        /// <param name="rawBytes">The raw bytes that this frame was extracted from.</param>
        public MmsPeriodicTemperatureModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            var temp = FromBytes(rawBytes);
            // The segment references the parent buffer, so GetBytes reflects any later writes to
            // that array.
            _rawBytes = rawBytes;
            InnerTemperature = temp.innerTemperature;
            Frame1OuterTemperature = temp.frame1OuterTemperature;
            Frame1CoreTemperature = temp.frame1CoreTemperature;
            OutOfRange = temp.outOfRange;
            InnerTemperatureInvalid = temp.innerTemperatureInvalid;
            OuterTemperatureInvalid = temp.outerTemperatureInvalid;
            // The range -256 to 255.9921875 is a signed 16-bit value in steps of 1/128.
            // 255.9921875 is 256 - 1/128.
            InnerTemperature.ThrowIfOutOfBounds($"{nameof(InnerTemperature)}", -256, 255.9921875);
            Frame1OuterTemperature.ThrowIfOutOfBounds($"{nameof(Frame1OuterTemperature)}", -256, 255.9921875);
            Frame1CoreTemperature.ThrowIfOutOfBounds($"{nameof(Frame1CoreTemperature)}", -256, 255.9921875);
        }

        /// <summary>
        /// Gets the InnerTemperature
        /// </summary>
        public double InnerTemperature { get; }

        /// <summary>
        /// Gets the Frame1OuterTemperature
        /// </summary>
        public double Frame1OuterTemperature { get; }

        /// <summary>
        /// Gets the Frame1CoreTemperature
        /// </summary>
        public double Frame1CoreTemperature { get; }

        /// <summary>
        /// Gets the OutOfRange
        /// </summary>
        public bool OutOfRange { get; }

        /// <summary>
        /// Gets the InnerTemperatureInvalid
        /// </summary>
        public bool InnerTemperatureInvalid { get; }

        /// <summary>
        /// Gets the OuterTemperatureInvalid
        /// </summary>
        public bool OuterTemperatureInvalid { get; }

        /// <summary>
        /// Returns the bytes from the current object
        /// </summary>
        /// <param name="innerTemperature">The innerTemperature value</param>
        /// <param name="frame1OuterTemperature">The frame1OuterTemperature value</param>
        /// <param name="frame1CoreTemperature">The frame1CoreTemperature value</param>
        /// <param name="outOfRange">The outOfRange value</param>
        /// <param name="innerTemperatureInvalid">The innerTemperatureInvalid value</param>
        /// <param name="outerTemperatureInvalid">The outerTemperatureInvalid value</param>
        /// <returns>A byte array containing the serialized values</returns>
        public static IReadOnlyList<byte> ToBytes(double innerTemperature, double frame1OuterTemperature, double frame1CoreTemperature, bool outOfRange, bool innerTemperatureInvalid, bool outerTemperatureInvalid)
        {
            var bytes = new List<byte>();
            // Each temperature takes 2 bytes. Field order must match the offsets 0, 2 and 4 used
            // in FromBytes.
            bytes.AddRange(innerTemperature.ToFixedPointBytes(-256, 255.9921875, true, 8, 7));
            bytes.AddRange(frame1OuterTemperature.ToFixedPointBytes(-256, 255.9921875, true, 8, 7));
            bytes.AddRange(frame1CoreTemperature.ToFixedPointBytes(-256, 255.9921875, true, 8, 7));
            byte flags = 0x00;
            if (outOfRange) flags |= 0x01;
            if (innerTemperatureInvalid) flags |= 0x02;
            if (outerTemperatureInvalid) flags |= 0x04;
            // Flag bits: 0x01 OutOfRange, 0x02 InnerTemperatureInvalid, 0x04
            // OuterTemperatureInvalid. The other bits are written as 0.
            bytes.Add(flags);
            if (bytes.Count < 12 - 5)
                bytes.AddRange(new byte[12 - 5 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Creates a new <see cref="MmsPeriodicTemperatureModalityV1Frame"/> from the provided data
        /// </summary>
        /// <param name="bytes">The data to extract from.</param>
        /// <returns>The values extracted from the incoming data</returns>
        public static (double innerTemperature, double frame1OuterTemperature, double frame1CoreTemperature, bool outOfRange, bool innerTemperatureInvalid, bool outerTemperatureInvalid) FromBytes(ArraySegment<byte> bytes)
        {
            // The caller must supply at least 7 bytes. Byte 6 is read directly, with no length
            // check.
            double innerTemperature = ((IReadOnlyList<byte>) bytes).GetDoubleFromFixedPointBytes(0, -256, 255.9921875, true, 8, 7);
            double frame1OuterTemperature = ((IReadOnlyList<byte>) bytes).GetDoubleFromFixedPointBytes(2, -256, 255.9921875, true, 8, 7);
            double frame1CoreTemperature = ((IReadOnlyList<byte>) bytes).GetDoubleFromFixedPointBytes(4, -256, 255.9921875, true, 8, 7);
            bool outOfRange = (bytes.Array[bytes.Offset + 6] & 0x01) != 0;
            bool innerTemperatureInvalid = (bytes.Array[bytes.Offset + 6] & 0x02) != 0;
            bool outerTemperatureInvalid = (bytes.Array[bytes.Offset + 6] & 0x04) != 0;
            return (innerTemperature, frame1OuterTemperature, frame1CoreTemperature, outOfRange, innerTemperatureInvalid, outerTemperatureInvalid);
        }

        /// <summary>
        /// Converts bytes to an array of frame values
        /// </summary>
        /// <param name="bytes">The data to parse</param>
        /// <returns>An array of frame values</returns>
        public static IMmsPeriodicTemperatureModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // The array holds Count / 7 entries. A trailing partial frame is skipped. For example,
            // 16 bytes give 2 frames and 2 unused bytes.
            var frame = new MmsPeriodicTemperatureModalityV1Frame[bytes.Count / 7];
            int count = 0;
            for (var offset = 0; offset < bytes.Count; offset += 7)
            {
                if (bytes.Count - offset < 7) break;
                frame[count++] = new MmsPeriodicTemperatureModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 7));
            }
            return frame;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is MmsPeriodicTemperatureModalityV1Frame other)) return false;
            return InnerTemperature.Equals(other.InnerTemperature)
               && Frame1OuterTemperature.Equals(other.Frame1OuterTemperature)
               && Frame1CoreTemperature.Equals(other.Frame1CoreTemperature)
               && OutOfRange.Equals(other.OutOfRange)
               && InnerTemperatureInvalid.Equals(other.InnerTemperatureInvalid)
               && OuterTemperatureInvalid.Equals(other.OuterTemperatureInvalid)
               ;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // Every field uses the same multiplier, so the result does not depend on field
                // order. Equal frames still hash alike.
                hashCode ^= InnerTemperature.GetHashCode() * 397;
                hashCode ^= Frame1OuterTemperature.GetHashCode() * 397;
                hashCode ^= Frame1CoreTemperature.GetHashCode() * 397;
                hashCode ^= OutOfRange.GetHashCode() * 397;
                hashCode ^= InnerTemperatureInvalid.GetHashCode() * 397;
                hashCode ^= OuterTemperatureInvalid.GetHashCode() * 397;
                return hashCode;
            }
        }

        /// <summary>
        /// Gets a formatted string of this instance
        /// </summary>
        /// <returns>A formatted string</returns>
        public override string ToString()
        {
            var builder = new StringBuilder("MmsPeriodicTemperatureModalityV1Frame(");
            builder.Append($"{nameof(InnerTemperature)}: {InnerTemperature}");
            builder.Append($", {nameof(Frame1OuterTemperature)}: {Frame1OuterTemperature}");
            builder.Append($", {nameof(Frame1CoreTemperature)}: {Frame1CoreTemperature}");
            builder.Append($", {nameof(OutOfRange)}: {OutOfRange}");
            builder.Append($", {nameof(InnerTemperatureInvalid)}: {InnerTemperatureInvalid}");
            builder.Append($", {nameof(OuterTemperatureInvalid)}: {OuterTemperatureInvalid}");
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Gets the bytes from this command
        /// </summary>
        /// <returns>A serialized list of bytes from the current command that can be used to rebuild it</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}

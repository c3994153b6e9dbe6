/*
 * Decodes and encodes one 30-byte system event record: group at byte 0, code at byte 1, a
 * big-endian 32-bit count of seconds since DateTimeElementDefinition.UtcEpoch at bytes 2–5, boot
 * count in the low four bits of byte 6, flags at byte 7 and 22 data bytes at 8–29. The constructor
 * decodes through FromBytes, keeps the original segment and rejects a record whose data is not
 * exactly 22 bytes. ArrayFromBytes cuts a buffer into records and pads short ones to 30 bytes so
 * they pass that check. A record in the NVM group can be re-read as an NVM frame through
 * AsNvmFrame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
// ReSharper disable RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    

    internal class AfsReadSystemEventLogV1DefaultFrame : IAfsReadSystemEventLogV1DefaultFrame
    {
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadSystemEventLogV1DefaultFrame(ArraySegment<byte> rawBytes)
        {
            var decoded = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            this.Group = decoded.Group;
            this.Code = decoded.Code;
            this.DateTime = decoded.DateTime;
            this.BootCount = decoded.BootCount;
            this.Flags = decoded.Flags;
            this.Data = decoded.Data;

            this.BootCount.ThrowIfOutOfBounds(nameof(this.BootCount), (byte)0, (byte)15);
            this.Flags.ThrowIfOutOfBounds(nameof(this.Flags), (byte)0, byte.MaxValue);
            // FromBytes returns empty data for segments under 30 bytes, so any shorter record
            // throws here.
            if (this.Data.Count != 22)
            {
                throw new ArgumentOutOfRangeException(nameof(this.Data), FormattableString.Invariant($"Invalid data length of '{this.Data.Count}'. The buffer should have at least 22 byte(s) and at most 22 byte(s)."));
            }
        }
        public SystemEventGroups Group { get; }
        public byte Code { get; }
        /// <summary>
        /// Null when the timestamp bytes are absent or hold zero seconds past the epoch.
        /// </summary>
        public DateTimeOffset? DateTime { get; }
        public byte BootCount { get; }
        public byte Flags { get; }
        public IReadOnlyList<byte> Data { get; }

        public static IReadOnlyList<byte> ToBytes(
            SystemEventGroups group,
            byte code,
            DateTimeOffset? dateTime,
            byte bootCount,
            byte flags,
            IReadOnlyList<byte> data)
        {
            var bytes = new List<byte>();
            bytes.AddRange(((int)group).ToBigEndianBytes(1));
            bytes.Add(code);
            // A null time is written as the epoch, that is 0 seconds, which FromBytes turns back
            // into null.
            dateTime = dateTime ?? DateTimeElementDefinition.UtcEpoch;
            // The cast drops fractional seconds: 90.7 seconds after the epoch is written as 90.
            bytes.AddRange(((uint)(dateTime.Value.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds)).ToBigEndianBytes(4));
            // Written as a whole byte, but FromBytes keeps only the low four bits, so 0x12 reads
            // back as 2.
            bytes.Add(bootCount);
            bytes.AddRange(flags.ToBigEndianBytes(1));
            if (data.Count != 22)
            {
                throw new ArgumentOutOfRangeException(nameof(data), FormattableString.Invariant($"Invalid data length of '{data.Count}'. The buffer should have at least 22 byte(s) and at most 22 byte(s)."));
            }
            bytes.AddRange(data);
            // Pads with zero bytes up to the fixed 30-byte record length.
            if (bytes.Count < (int)30)
            {
                bytes.AddRange(new byte[(int)30 - bytes.Count]);
            }
            return bytes;
        }

        public static (
            SystemEventGroups Group,
            byte Code,
            DateTimeOffset? DateTime,
            byte BootCount,
            byte Flags,
            IReadOnlyList<byte> Data) FromBytes(
            ArraySegment<byte> bytes)
        {
            // Each field checks the segment length first and falls back to zero, null or empty
            // when its bytes are missing.
            var group = bytes.Count < (int)1 ? (int)0 : bytes.Array[bytes.Offset];
            var code = bytes.Count < (int)2 ? (byte)0 : bytes.Array[bytes.Offset + 1];
            DateTimeOffset? dateTime;
            if (bytes.Count < (int)6)
            {
                dateTime = null;
            }
            else
            {
                var epoch = DateTimeElementDefinition.UtcEpoch;
                dateTime = epoch.AddSeconds(bytes.GetUInt32(2, true));
                // A zero timestamp is reported as no time rather than as the epoch itself.
                if (dateTime == DateTimeElementDefinition.UtcEpoch)
                {
                    dateTime = null;
                }
            }
            // Only bits 0–3 of byte 6 form the boot count; the upper four bits are discarded.
            var bootCount = bytes.Count < (int)7 ? (byte)0 : (byte)((byte)(bytes.Array[bytes.Offset + 6] & 0x0F));
            var flags = bytes.Count < (int)8 ? (byte)0 : bytes.Array[bytes.Offset + 7];
            // TakeRange(8, 30) gives the 22 bytes from offset 8 to the end of the record; anything
            // past byte 30 is ignored.
            var data = bytes.Count < (int)30 ? Array.Empty<byte>() : bytes.TakeRange(8, 30).ToArray();
            return ((SystemEventGroups)group, code, dateTime, bootCount, flags, data);
        }

        public static IAfsReadSystemEventLogV1DefaultFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            // The array holds whole records only: 65 bytes at 30 per record gives 2 frames, and
            // the last 5 bytes are dropped.
            AfsReadSystemEventLogV1DefaultFrame[] frames = new AfsReadSystemEventLogV1DefaultFrame[bytes.Count / numBytesPerFrame];
            int recordCount = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    // not enough bytes for a record
                    break;
                }

                ArraySegment<byte> recordBytes;
                // A record shorter than 30 bytes is copied into a zeroed 30-byte buffer so Data
                // gets its required 22 bytes; full-length records are sliced in place.
                if (numBytesPerFrame < 30)
                {
                    var frameBytes = new byte[30];
                    Array.Copy(bytes.Array, bytes.Offset + i, frameBytes, 0, numBytesPerFrame);
                    recordBytes = new ArraySegment<byte>(frameBytes);
                }
                else
                {
                    recordBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }
                frames[recordCount++] = new AfsReadSystemEventLogV1DefaultFrame(recordBytes);
            }

            return frames;
        }

        public override bool Equals(object obj)
        {
            if ((object)this == obj)
            {
                // a==a
                return true;
            }

            if (!(obj is AfsReadSystemEventLogV1DefaultFrame toCompare))
            {
                // type mismatch
                return false;
            }

            // Data is compared by content, and DateTime by value, with two nulls equal.
            return this.Group.Equals(toCompare.Group)
                   && this.Code.Equals(toCompare.Code)
                   && this.DateTime.Equals(toCompare.DateTime)
                   && this.BootCount.Equals(toCompare.BootCount)
                   && this.Flags.Equals(toCompare.Flags)
                   && this.Data.SequenceEqual(toCompare.Data)
                   ;
        }

        /// <summary>
        /// Hashes the same fields Equals compares, each scaled by 397 and XORed together.
        /// </summary>
        public override int GetHashCode()
        {
            return 0
                   ^ this.Group.GetHashCode() *397
                   ^ this.Code.GetHashCode() *397
                   ^ this.DateTime.GetHashCode() *397
                   ^ this.BootCount.GetHashCode() *397
                   ^ this.Flags.GetHashCode() *397
                   ^ EnumerableExtensions.GetHashCode<byte>(this.Data) *397
                   ;
        }

        public override string ToString()
        {
            var strBuilder = new StringBuilder(nameof(AfsReadSystemEventLogV1DefaultFrame) + "(");
            strBuilder.Append($"{nameof(this.Group)}: {this.Group}");
            strBuilder.Append($", {nameof(this.Code)}: {this.Code}");
            // The time is left out of the text when it is null.
            if (this.DateTime != null)
            {
                strBuilder.Append($", {nameof(this.DateTime)}: {this.DateTime}");
            }
            strBuilder.Append($", {nameof(this.BootCount)}: {this.BootCount}");
            strBuilder.Append($", {nameof(this.Flags)}: {this.Flags}");
            strBuilder.Append($", {nameof(this.Data)}: [{this.Data.Count}] {this.Data.ToHexString(" ")}");
            strBuilder.Append(")");
            return strBuilder.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public IAfsReadSystemEventLogV1DefaultFrame AsDefaultFrame()
        {
            return this;
        }

        /// <summary>
        /// Re-decodes the same raw bytes as a new NVM frame only when the group is NVM; any other
        /// group gives null.
        /// </summary>
        public IAfsReadSystemEventLogV1NvmFrame AsNvmFrame()
        {
            if (this.Group == SystemEventGroups.Nvm)
            {
                return new AfsReadSystemEventLogV1NvmFrame(_rawBytes);
            }

            return null;
        }

        /// <summary>
        /// Only the default views return this object; AsNvmBaseFrame returns null even for an
        /// NVM-group record.
        /// </summary>
        public IAfsReadSystemEventLogV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return this;
        }

        public IAfsReadSystemEventLogV1NvmBaseFrame AsNvmBaseFrame()
        {
            return null;
        }
    }
}

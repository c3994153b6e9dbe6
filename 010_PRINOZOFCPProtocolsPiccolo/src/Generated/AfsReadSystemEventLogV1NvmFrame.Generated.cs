/*
 * Decodes and encodes one NVM-group entry of the system event log as a 30-byte big-endian record.
 * The record holds group byte 1, an event code, a 4-byte seconds count from the UTC epoch, the
 * boot count in the low nibble of byte 6, an erase flag in bit 0 of byte 7, then a 4-byte address
 * and three 2-byte page fields, padded with zeros. The constructor runs FromBytes, range-checks
 * the result and keeps the raw segment for GetBytes. ArrayFromBytes cuts a buffer into fixed-size
 * records and builds one frame per record, while ToBytes writes the same layout back. Equality and
 * hashing use the decoded fields only.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{

    internal class AfsReadSystemEventLogV1NvmFrame : IAfsReadSystemEventLogV1NvmFrame, IAfsReadSystemEventLogV1NvmBaseFrame, IAfsReadSystemEventLogV1BaseFrame, IAfsReadSystemEventLogV1Frame
    {
        /// <summary>
        /// Segment the frame was built from, returned as is by GetBytes; for a short record passed
        /// through ArrayFromBytes this is the zero-padded 30-byte copy, not the caller's bytes.
        /// </summary>
        private readonly ArraySegment<Byte> _rawBytes;
        /// <summary>
        /// Constant for this class and matching the group byte 1 that FromBytes requires at offset
        /// 0.
        /// </summary>
        public SystemEventGroups Group { get; } = SystemEventGroups.Nvm;
        public AfsReadSystemEventLogV1NvmFrame(ArraySegment<Byte> rawBytes)
        {
            // Decoding runs before any field is set, so a wrong group byte throws before the
            // object holds any values.
            var values = FromBytes(rawBytes);
            this._rawBytes = rawBytes;
            this.Code = values.code;
            this.DateTime = values.dateTime;
            this.BootCount = values.bootCount;
            this.Erase = values.erase;
            this.Address = values.address;
            this.BadPage = values.badPage;
            this.ReplacementPage = values.replacementPage;
            this.BadPageCount = values.badPageCount;
            // FromBytes masks BootCount to four bits, so it already lies in the checked range
            // 0..15; the other checks span the full range of their types.
            this.BootCount.ThrowIfOutOfBounds(nameof(this.BootCount), (Byte)0, (Byte)15);
            this.Address.ThrowIfOutOfBounds(nameof(this.Address), 0U, UInt32.MaxValue);
            this.BadPage.ThrowIfOutOfBounds(nameof(this.BadPage), (UInt16)0, UInt16.MaxValue);
            this.ReplacementPage.ThrowIfOutOfBounds(nameof(this.ReplacementPage), (UInt16)0, UInt16.MaxValue);
            this.BadPageCount.ThrowIfOutOfBounds(nameof(this.BadPageCount), (UInt16)0, UInt16.MaxValue);
        }
        public SystemEventNvmCodes Code { get; }
        /// <summary>
        /// Null when the record holds zero seconds or is too short to hold a timestamp; ToBytes
        /// writes null back as zero seconds.
        /// </summary>
        public System.DateTimeOffset? DateTime { get; }
        public Byte BootCount { get; }
        public Boolean Erase { get; }
        public UInt32 Address { get; }
        public UInt16 BadPage { get; }
        public UInt16 ReplacementPage { get; }
        public UInt16 BadPageCount { get; }
        
        /// <summary>
        /// Writes the layout that FromBytes reads. For example, a dateTime of the epoch plus 3600 s
        /// becomes 00 00 0E 10 at offsets 2..5, and the 18 written bytes are padded with 12 zeros
        /// to reach 30.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(SystemEventNvmCodes code, System.DateTimeOffset? dateTime, Byte bootCount, Boolean erase, UInt32 address, UInt16 badPage, UInt16 replacementPage, UInt16 badPageCount)
        {
            var bytes = new List<Byte>();
            // Group byte; FromBytes rejects any other value.
            bytes.AddRange(1.ToBigEndianBytes(1));
            bytes.AddRange(((Int32)(code)).ToBigEndianBytes(1));
            // A null time is stored as the epoch, i.e. zero seconds, which FromBytes turns back
            // into null.
            if (dateTime == null) { dateTime = Common.Parameters.LogicalDefinitions.DateTimeElementDefinition.UtcEpoch; }
            // The elapsed time is truncated to a whole number of seconds held in a UInt32.
            bytes.AddRange(((UInt32)(dateTime.Value.Subtract(Common.Parameters.LogicalDefinitions.DateTimeElementDefinition.UtcEpoch)).TotalSeconds).ToBigEndianBytes(4));
            // Written as the full byte, but FromBytes keeps only its low four bits.
            bytes.Add(bootCount);
            // Only bit 0 carries the erase flag; the other bits of this byte stay zero.
            Byte @event = 0;
            if (erase) @event |= (Byte)0x01;
            bytes.Add(@event);
            bytes.AddRange(address.ToBigEndianBytes(4));
            bytes.AddRange(badPage.ToBigEndianBytes(2));
            bytes.AddRange(replacementPage.ToBigEndianBytes(2));
            bytes.AddRange(badPageCount.ToBigEndianBytes(2));
            if (bytes.Count < 30) bytes.AddRange(new Byte[30 - bytes.Count]);
            
            return bytes;
        }

        /// <summary>
        /// Each field after the group byte is read only if the segment reaches that field's last
        /// byte; otherwise it falls back to zero, false or null, so short records decode without
        /// throwing.
        /// </summary>
        public static (SystemEventNvmCodes code, DateTimeOffset? dateTime, Byte bootCount, Boolean erase, UInt32 address, UInt16 badPage, UInt16 replacementPage, UInt16 badPageCount) FromBytes(ArraySegment<Byte> bytes)
        {
            if (bytes.Array[bytes.Offset] != 1) throw new PiccoloProtocolCommandException("Unexpected group value");
            
            Int32 code = bytes.Count < 2 ? 0 : bytes.Array[bytes.Offset + 1];

            DateTimeOffset? dateTime;
            if (bytes.Count < 6) dateTime = null;
            else
            {
                // Adds the big-endian seconds at offsets 2..5 to the epoch.
                dateTime = Common.Parameters.LogicalDefinitions.DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(2, true));
                // Zero seconds means no timestamp was recorded.
                if (dateTime == Common.Parameters.LogicalDefinitions.DateTimeElementDefinition.UtcEpoch) dateTime = null;
            }

            // The upper four bits of byte 6 are dropped.
            Byte bootCount = bytes.Count < 7 ? (Byte)0 : (Byte)(bytes.Array[bytes.Offset + 6] & (Byte)0x0F);
            
            Boolean erase = bytes.Count >= 8 && (bytes.Array[bytes.Offset + 7] & (Byte)0x01) != 0;
            
            UInt32 address = bytes.Count < 12 ? 0U : bytes.GetUInt32(8, true);
            
            UInt16 badPage = bytes.Count < 14 ? (UInt16)0 : bytes.GetUInt16(12, true);
            
            UInt16 replacementPage = bytes.Count < 16 ? (UInt16)0 : bytes.GetUInt16(14, true);
            
            UInt16 badPageCount = bytes.Count < 18 ? (UInt16)0 : bytes.GetUInt16(16, true);
            
            return ((SystemEventNvmCodes)code, dateTime, bootCount, erase, address, badPage, replacementPage, badPageCount);
        }
        
        
        /// <summary>
        /// Builds bytes.Count / numBytesPerFrame frames and drops any trailing partial record; a
        /// numBytesPerFrame of zero makes this division throw. For example, 65 bytes at 20 per
        /// frame give three frames, and the last 5 bytes are ignored.
        /// </summary>
        public static IAfsReadSystemEventLogV1NvmFrame[] ArrayFromBytes(ArraySegment<Byte> bytes, UInt16 numBytesPerFrame)
        {
            var retVal = new AfsReadSystemEventLogV1NvmFrame[bytes.Count / numBytesPerFrame];
            int index = 0;
            for (int offset = 0; offset < bytes.Count; offset += numBytesPerFrame)
            {
                // Stops at the leftover tail, which keeps index within the array sized above.
                if ((bytes.Count - offset) < numBytesPerFrame) break;
                
                ArraySegment<Byte> frameBytes;
                // Records shorter than 30 bytes are copied into a zeroed 30-byte buffer so that
                // every field offset exists. Records of 30 bytes or more are referenced in place
                // without copying.
                if (numBytesPerFrame < 30)
                {
                    var tmp = new Byte[30];
                    Array.Copy(bytes.Array, bytes.Offset + offset, tmp, 0, numBytesPerFrame);
                    frameBytes = new ArraySegment<byte>(tmp);
                }
                else
                {
                    frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, numBytesPerFrame);
                }

                retVal[index++] = new AfsReadSystemEventLogV1NvmFrame(frameBytes);
            }

            return retVal;
        }


        /// <summary>
        /// Compares decoded fields only, so records that differ in padding or in the dropped high
        /// bits of the boot-count byte count as equal.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadSystemEventLogV1NvmFrame other)) return false;
            return
               Equals(Group, other.Group) &&
               Equals(Code, other.Code) &&
               Equals(DateTime, other.DateTime) &&
               Equals(BootCount, other.BootCount) &&
               Equals(Erase, other.Erase) &&
               Equals(Address, other.Address) &&
               Equals(BadPage, other.BadPage) &&
               Equals(ReplacementPage, other.ReplacementPage) &&
               Equals(BadPageCount, other.BadPageCount);
        }

        /// <summary>
        /// Hashes the same fields that Equals compares, so equal frames get equal hashes; unchecked
        /// lets the multiplications wrap around.
        /// </summary>
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                hashCode = hashCode ^ (this.Group.GetHashCode() * 397);
                hashCode = hashCode ^ (this.Code.GetHashCode() * 397);
                hashCode = hashCode ^ (this.DateTime.GetHashCode() * 397);
                hashCode = hashCode ^ (this.BootCount.GetHashCode() * 397);
                hashCode = hashCode ^ (this.Erase.GetHashCode() * 397);
                hashCode = hashCode ^ (this.Address.GetHashCode() * 397);
                hashCode = hashCode ^ (this.BadPage.GetHashCode() * 397);
                hashCode = hashCode ^ (this.ReplacementPage.GetHashCode() * 397);
                hashCode = hashCode ^ (this.BadPageCount.GetHashCode() * 397);
                return hashCode;
            }
        }


        /// <summary>
        /// Leaves DateTime out of the text when it is null.
        /// </summary>
        public override String ToString()
        {
            var retVal = new StringBuilder("AfsReadSystemEventLogV1NvmFrame(");
            retVal.Append($"Group: {this.Group}");
            retVal.Append($", Code: {Code}");
            if ((DateTime.HasValue))
            {
            retVal.Append($", DateTime: {DateTime}");
            }

            retVal.Append($", BootCount: {BootCount}");
            retVal.Append($", Erase: {Erase}");
            retVal.Append($", Address: {Address}");
            retVal.Append($", BadPage: {BadPage}");
            retVal.Append($", ReplacementPage: {ReplacementPage}");
            retVal.Append($", BadPageCount: {BadPageCount}");
            retVal.Append(")");
            return retVal.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<Byte> GetBytes()
        {
            return this._rawBytes;
        }
        /// <inheritdoc />
        public IAfsReadSystemEventLogV1NvmFrame AsNvmFrame()
        {
            // This frame is the NVM kind, so the NVM accessors return the frame itself and the
            // Default accessors return null; callers can tell the kind by checking for null.
            return this;
        }
        /// <inheritdoc />
        public IAfsReadSystemEventLogV1DefaultFrame AsDefaultFrame()
        {
            return null;
        }

        /// <inheritdoc />
        public IAfsReadSystemEventLogV1NvmBaseFrame AsNvmBaseFrame()
        {
            return this;
        }
        /// <inheritdoc />
        public IAfsReadSystemEventLogV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return null;
        }
    }
}

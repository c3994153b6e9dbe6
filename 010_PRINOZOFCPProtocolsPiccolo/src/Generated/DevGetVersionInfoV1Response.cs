using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Dev Get Version Info (V1)
    internal class DevGetVersionInfoV1Response : IDevGetVersionInfoV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;
        
        /// <summary>
        /// Constructs an instance of a Dev Get Version Info (V1) argument from deserialized input data
        /// </summary>
        /// <param name="rawBytes">The raw bytes constructing this type</param>
        /// <param name="remainingBytes">The bytes remaining after deserializing the argument</param>
        public DevGetVersionInfoV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // Keeps only the consumed bytes; the whole input is kept when nothing remains.
            _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset);
            ChipId = tuple.Item2;
            ApplicationType = tuple.Item3;
            Encrypted = tuple.Item4;
            QSpy = tuple.Item5;
            // A ushort is always within 0..65535, so this check never fails.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ChipId, nameof(ChipId), (ushort)0, (ushort)65535);
        }
        
        /// <summary>
        /// The Dev Get Version Info (V1) Length
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// ID of the device/specific hardware.
        /// </summary>
        public ushort ChipId { get; }
        
        /// <summary>
        /// Type of AID/App
        /// </summary>
        public ApplicationTypes ApplicationType { get; }
        
        /// <summary>
        /// true if AID is using encrypted version
        /// </summary>
        public bool Encrypted { get; }
        
        /// <summary>
        /// true if AID is using qSpy accessible version
        /// </summary>
        public bool QSpy { get; }

        ///<summary>
        /// Serialize the arguments in this response type to a byte array
        ///</summary>
        public static IReadOnlyList<byte> ToBytes(ushort chipId, ApplicationTypes applicationType, bool encrypted, bool qSpy)
        {
            var bytes = new List<byte>();
            // The length counts the payload after it: two chip ID bytes, one application type byte
            // and one info byte.
            byte length = 4;
            bytes.Add(length);
            // Reversed so the chip ID is written in the byte order that the decoder's GetUInt16(1,
            // false) reads back.
            bytes.AddRange(chipId.ToBigEndianBytes(2).Reverse());
            // Only the low byte of the application type is written.
            bytes.AddRange(((int) applicationType).ToBigEndianBytes(1));
            byte info = 0;
            // Bit 0 is encrypted and bit 1 is qSpy; the other bits stay clear.
            if (encrypted) info |= 1 << 0;
            if (qSpy) info |= 1 << 1;
            bytes.Add(info);
            // Five bytes are always added above, so this padding never runs.
            if (bytes.Count < 1)
                bytes.AddRange(new byte[1 - bytes.Count]);
            return bytes;
        }
        
        ///<summary>
        /// Deserialize the arguments in this response type from the input byte array
        ///</summary>
        public static (byte length, ushort chip_id, ApplicationTypes application_type, bool encrypted, bool qSpy) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetVersionInfoV1");
            var length = bytes.Array[bytes.Offset];
            // The declared length plus the length byte must fit within the input.
            if (bytes.Count < length + 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for DevGetVersionInfoV1");
            // A chip ID needs bytes 1 and 2; shorter input decodes it as 0.
            var chipId = bytes.Count < 3 ? (ushort)0 : bytes.GetUInt16(1, false);
            var applicationType = bytes.Count < 4 ? (ApplicationTypes)0 : (ApplicationTypes)bytes.Array[bytes.Offset + 3];
            var encrypted = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & (1 << 0)) != 0;
            var qSpy = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & (1 << 1)) != 0;
            // Skips the length byte and the payload, and at least one byte when length is 0.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, chipId, applicationType, encrypted, qSpy);
        }

        /// <summary>
        /// Prints stringified representation of this response type
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("DevGetVersionInfoV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", ChipId: {ChipId}");
            sb.Append($", ApplicationType: {ApplicationType}");
            sb.Append($", Encrypted: {Encrypted}");
            sb.Append($", QSpy: {QSpy}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the underlying bytes of this argument
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}

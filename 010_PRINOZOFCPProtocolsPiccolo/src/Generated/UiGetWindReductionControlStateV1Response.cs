using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <remarks>
    /// 
    /// @version 1
    /// 
    /// Byte Field: Length
    /// Description: The number of bytes contained in the structure
    /// Minimum value: 2
    /// Maximum value: 2
    /// 
    /// Bit Field: Flags.0
    /// Description: This flag is used to indicate whether Wind Reduction is active; set to 1 if active.
    /// 
    /// Byte Field: Strength
    /// Description: This property is used to indicate and set the strength setting for wind reduction.
    /// Minimum value: 0
    /// Maximum value: 255
    ///
    /// </remarks>
    internal class UiGetWindReductionControlStateV1Response : IUiGetWindReductionControlStateV1Response
    {
        /// <summary>
        /// Holds only the bytes this structure consumed, so GetBytes and ToString never include
        /// data from the next structure.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public UiGetWindReductionControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var flags, var strength) = FromBytes(rawBytes, out remainingBytes);

            // Trims the segment to end where the remainder starts, so trailing data is excluded.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset )
                : rawBytes;

            Flags = flags;
            Strength = strength;

            // Flags is a byte, so this 0 to 255 check always passes.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Flags, nameof(Flags), 0, 255);
        }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// The number of bytes contained in the structure
        /// Minimum value: 2
        /// Maximum value: 2
        ///
        /// </summary>
        /// <value></value>
        public byte Length { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// No description
        ///
        /// </summary>
        /// <value></value>
        public byte Flags { get; }
        /// <summary>
        /// 
        /// Bit Field
        /// Offset: Strength.0
        /// This property is used to indicate and set the strength setting for wind reduction.
        /// 
        /// </summary>
        /// <value></value>
        public WindReductionStrengthSettings Strength { get; }


        /// <summary>
        /// Writes a length byte of 2, the raw flags byte, then the strength enum value as a single
        /// byte. Strength values above 255 are cut to one byte.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte flags, WindReductionStrengthSettings strength)
        {
            var bytes = new List<byte>();

            var length = (byte)2;
            bytes.Add(length);
            
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(flags, (byte)1));
            
            // Strength sits at bit 0, so the shift is zero and the value is written unchanged.
            var strengthValue = 0;
            strengthValue |= (int) strength << 0;
            bytes.AddRange(((int)strengthValue).ToBigEndianBytes(1));
            // The list already holds 3 bytes at this point, so this padding never runs.
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// A full structure is length + 1 bytes. For example, a length of 2 means 3 bytes: the
        /// length byte, flags, and strength.
        /// </summary>
        public static (byte length, byte flags, WindReductionStrengthSettings strength) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetWindReductionControlStateV1");
            }

            var length = bytes.Array[bytes.Offset];

            if (bytes.Count < length+1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetWindReductionControlStateV1");
            }
            
            var flags = bytes.Count < 2 ? (byte)0 : bytes.Array[bytes.Offset + 1];
            // Only the low 3 bits carry the strength, so values 0 to 7 are possible; the upper
            // bits of the byte are dropped. For example, 0x0B decodes as 3.
            var strengthRaw = bytes.Count >= 3 ? (byte)(bytes.Array[bytes.Offset + 2] & 0x7) :(byte)0;
            var strength = (WindReductionStrengthSettings)strengthRaw;
            // The remainder starts after length + 1 bytes, or after at least 1 byte.
            remainingBytes = bytes.Count > Math.Max(1, length+1) ? bytes.Skip(Math.Max(1, length+1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, strength);
        }
        public override string ToString()
        {
            var builder = new StringBuilder(nameof(UiGetWindReductionControlStateV1Response));
            builder.Append("(");
            builder.Append($"Length: {Length}");
            builder.Append($", Flags: {Flags}");
            builder.Append($", Strength: {Strength}");
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}

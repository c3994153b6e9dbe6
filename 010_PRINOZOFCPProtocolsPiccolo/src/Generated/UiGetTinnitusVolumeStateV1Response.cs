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
    /// Minimum value: 4
    /// Maximum value: 4
    /// 
    /// Bit Field: Flags.0
    /// Description: This flag indicated whether the tinnitus audio is currently muted
    /// 
    /// Byte Field: Index
    /// Description: Current noise generator preset number (references an instance in the DN TinnitusSynthesisPresetObject array)
    /// Minimum value: 0
    /// Maximum value: 255
    /// 
    /// Byte Field: Level
    /// Description: The current level of the tinnitus stimulus
    /// Minimum value: 0
    /// Maximum value: 100
    /// 
    /// Byte Field: DefaultValue
    /// Description: The default level of the tinnitus stimulus
    /// Minimum value: 0
    /// Maximum value: 100
    ///
    /// </remarks>
    internal class UiGetTinnitusVolumeStateV1Response : IUiGetTinnitusVolumeStateV1Response
    {
        /// <summary>
        /// Holds only the bytes this structure consumed, so GetBytes and ToString never include
        /// data that belongs to the next structure in the buffer.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public UiGetTinnitusVolumeStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var muted, var index, var level, var defaultValue) = FromBytes(rawBytes, out remainingBytes);

            // Trims the segment to end where the remainder starts. With a 4-byte length and 8
            // input bytes at offset 0, the remainder starts at offset 5 and this keeps bytes 0 to
            // 4.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset )
                : rawBytes;

            Muted = muted;
            Index = index;
            Level = level;
            DefaultValue = defaultValue;

            // Each field is a byte, so a 0 to 255 check always passes; the tighter 0 to 100 range
            // stated for Level and DefaultValue is not enforced here.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof(Index), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof(Level), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DefaultValue, nameof(DefaultValue), 0, 255);
        }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// The number of bytes contained in the structure
        /// Minimum value: 4
        /// Maximum value: 4
        ///
        /// </summary>
        /// <value></value>
        public byte Length { get; }
        /// <summary>
        /// 
        /// Bit Field
        /// Offset: Flags.0
        /// No description
        /// 
        /// </summary>
        /// <value></value>
        public bool Muted { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// Current noise generator preset number (references an instance in the DN TinnitusSynthesisPresetObject array)
        /// Minimum value: 0
        /// Maximum value: 255
        ///
        /// </summary>
        /// <value></value>
        public byte Index { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// The current level of the tinnitus stimulus
        /// Minimum value: 0
        /// Maximum value: 100
        ///
        /// </summary>
        /// <value></value>
        public byte Level { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// The default level of the tinnitus stimulus
        /// Minimum value: 0
        /// Maximum value: 100
        ///
        /// </summary>
        /// <value></value>
        public byte DefaultValue { get; }


        /// <summary>
        /// Builds the layout FromBytes reads: a length byte of 4, a flags byte with bit 0 for
        /// muted, then index, level and default value, one byte each.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            var bytes = new List<byte>();

            var length = (byte)4;
            bytes.Add(length);
            
            var flags = (byte)0;

            if(muted)
            {
                flags |= (byte)(1 << 0);
            }
            bytes.Add(flags);
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(index, (byte)1));
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(level, (byte)1));
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(defaultValue, (byte)1));
            
            // The list already holds 5 bytes at this point, so this padding never runs.
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// The first byte counts only the bytes after itself, so a full structure is length + 1
        /// bytes. For example, a length of 4 means 5 bytes in total.
        /// </summary>
        public static (byte length, bool muted, byte index, byte level, byte defaultValue) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetTinnitusVolumeStateV1");
            }

            var length = bytes.Array[bytes.Offset];

            // Throws if the buffer is shorter than the length byte claims, even when the missing
            // bytes would only have been defaulted below.
            if (bytes.Count < length+1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetTinnitusVolumeStateV1");
            }
            
            // Any field beyond the end of the buffer reads as 0 or false instead of throwing. This
            // only happens when the length byte is small enough to pass the check above.
            var muted = bytes.Count >= 2 && (bytes.Array[bytes.Offset+ 1] & 1 << 0) != 0;
            var index = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            var level = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            var defaultValue = bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4];
            // Math.Max keeps at least the length byte consumed. Anything beyond length + 1 bytes
            // is handed back as the remainder for the next decoder.
            remainingBytes = bytes.Count > Math.Max(1, length+1) ? bytes.Skip(Math.Max(1, length+1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, muted, index, level, defaultValue);
        }
        public override string ToString()
        {
            var builder = new StringBuilder(nameof(UiGetTinnitusVolumeStateV1Response));
            builder.Append("(");
            builder.Append($"Length: {Length}");
            builder.Append($", Muted: {Muted}");
            builder.Append($", Index: {Index}");
            builder.Append($", Level: {Level}");
            builder.Append($", DefaultValue: {DefaultValue}");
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

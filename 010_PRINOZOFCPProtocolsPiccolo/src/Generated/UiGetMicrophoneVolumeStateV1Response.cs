/*
 * Decodes the microphone-volume state reply: a length byte, a flag byte whose lowest bit is Muted,
 * then Index, Level and DefaultValue bytes. FromBytes checks that the segment covers the declared
 * length and extracts the fields. The constructor stores them along with the consumed input bytes,
 * which GetBytes and ToString then expose. ToBytes writes the five-byte form from values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using System;

    internal class UiGetMicrophoneVolumeStateV1Response : IUiGetMicrophoneVolumeStateV1Response
    {
        /// <summary>
        /// This is the input up to the end of the declared reply, excluding bytes returned as
        /// remainingBytes; when nothing remains, it is the whole input segment.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// This is the length byte as received; ToBytes always writes 4 here.
        /// </summary>
        public byte Length { get; }
        /// <summary>
        /// Only bit value 1 of the flag byte is read, and every other bit is ignored.
        /// </summary>
        public bool Muted { get; }
        public byte Index { get; }
        public byte Level { get; }
        public byte DefaultValue { get; }

        /// <summary>
        ///   initialize serializeable field values from byte array
        /// </summary>
        /// <param name="rawBytes"></param>
        /// <param name="remainingBytes"></param>
        public UiGetMicrophoneVolumeStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte Length, bool Muted, byte Index, byte Level, byte DefaultValue
                ) p = FromBytes(rawBytes, out remainingBytes);

            //save the bytes from the remaining bytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = p.Length;
            Muted = p.Muted;
            Index = p.Index;
            Level = p.Level;
            DefaultValue = p.DefaultValue;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof(Index), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof(Level), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DefaultValue, nameof(DefaultValue), 0, 255);
        }

        /// <summary>
        ///   encode fields to new byte array.
        /// </summary>
        /// <returns>A byte-array filled including response data.</returns>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            List<byte> result = new List<byte>();
            // encode aid return bytes.

            // encode length
            byte aidReturnBytesLength = 4;
            // The length byte 4 counts the flag, Index, Level and DefaultValue bytes that follow
            // it.
            result.Add(aidReturnBytesLength);


            // encode Muted (bool)
            byte mask = 0;
            if (muted) mask = (byte)(mask | 1);

            // For example, muted with index 2, level 30 and default 20 encodes as [4, 1, 2, 30,
            // 20].
            result.Add(mask);

            // encode Index
            result.AddRange(index.ToBigEndianBytes(1));


            // encode Level
            result.AddRange(level.ToBigEndianBytes(1));


            // encode DefaultValue
            result.AddRange(defaultValue.ToBigEndianBytes(1));

            if (result.Count < aidReturnBytesLength)
            {
                result.AddRange(new byte[aidReturnBytesLength - result.Count]);
            }
            return result;
        }

        /// <summary>
        ///   decode aid return bytes from byte array.
        /// </summary>
        public static (byte Length, bool Muted, byte Index, byte Level, byte DefaultValue) 
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // With no bytes at all there is no length to read, so the input is rejected.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), 
                    "Data contains less than the minimum number of bytes for UiGetMicrophoneVolumeStateV1");
            }

            byte length = bytes.Array[bytes.Offset];
            // A segment shorter than 1 + length throws; for example, [4, 1, 2] declares four body
            // bytes but holds two.
            if (bytes.Count < (length + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "The aid returned insufficient data for UiGetMicrophoneVolumeStateV1");
            }

            // decode Muted field.
            bool muted = bytes.Count >= 2 && ((bytes.Array[bytes.Offset + 1] & 1) != 0);
            // decode Index field.
            byte index = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            // decode Level field.
            byte level = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            // decode DefaultValue field.
            byte defaultValue = bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4];
            // define remaining bytes.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            // Field presence is tested against the whole segment's count, not the length byte. For
            // example, [1, 1, 9, 9] decodes as Muted true, Index 9, Level 9 and DefaultValue 0,
            // while the remainder, cut after 1 + length, is [9, 9]. An input of [0] gives all
            // defaults and an empty remainder.
            return (length, muted, index, level, defaultValue);
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("UiGetMicrophoneVolumeStateV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Muted: {Muted}");
            sb.Append($", Index: {Index}");
            sb.Append($", Level: {Level}");
            sb.Append($", DefaultValue: {DefaultValue}");
            // Only the consumed bytes appear in the hex dump.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")})");
            return sb.ToString();
        }
        public IReadOnlyList<byte> GetBytes()
        {
            // The returned segment shares the caller's array rather than holding a copy.
            return _rawBytes;
        }
    }
}

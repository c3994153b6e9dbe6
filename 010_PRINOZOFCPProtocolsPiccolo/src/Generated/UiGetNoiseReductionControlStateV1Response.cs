/*
 * Decodes the noise-reduction control state reply: a length byte, a Flags byte, and a byte whose
 * low three bits give the strength setting. FromBytes validates the declared length and extracts
 * both fields. The constructor stores them along with the consumed bytes. ToBytes produces the
 * form [2, flags, strength] from values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using System;

    internal class UiGetNoiseReductionControlStateV1Response : IUiGetNoiseReductionControlStateV1Response
    {
        /// <summary>
        /// This is the input up to the end of the declared body; trailing bytes returned as
        /// remainingBytes are left out.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        public byte Length { get; }
        public byte Flags { get; }
        /// <summary>
        /// Strength is cast from a 3-bit value, so it holds 0 to 7 even when the enum has no member
        /// with that number.
        /// </summary>
        public MnrBnrNoiseReductionStrengthSettings Strength { get; }

        /// <summary>
        ///   initialize serializeable field values from byte array
        /// </summary>
        /// <param name="rawBytes"></param>
        /// <param name="remainingBytes"></param>
        public UiGetNoiseReductionControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte Length, byte Flags, MnrBnrNoiseReductionStrengthSettings Strength
                ) p = FromBytes(rawBytes, out remainingBytes);

            //save the bytes from the remaining bytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = p.Length;
            Flags = p.Flags;
            Strength = p.Strength;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Flags, nameof(Flags), 0, 255);
        }

        /// <summary>
        ///   encode fields to new byte array.
        /// </summary>
        /// <returns>A byte-array filled including response data.</returns>
        public static IReadOnlyList<byte> ToBytes(byte flags, MnrBnrNoiseReductionStrengthSettings strength)
        {
            List<byte> result = new List<byte>();
            // encode aid return bytes.

            // encode length
            byte aidReturnBytesLength = 2;
            // The length byte 2 counts the Flags and Strength bytes, and Strength is written as
            // its integer value in one byte.
            result.Add(aidReturnBytesLength);


            // encode Flags (byte)
            result.AddRange(flags.ToBigEndianBytes(1));

            // encode Strength
            result.AddRange(((int)strength).ToBigEndianBytes(1));

            if (result.Count < aidReturnBytesLength)
            {
                result.AddRange(new byte[aidReturnBytesLength - result.Count]);
            }
            return result;
        }

        /// <summary>
        ///   decode aid return bytes from byte array.
        /// </summary>
        public static (byte Length, byte Flags, MnrBnrNoiseReductionStrengthSettings Strength) 
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // A length byte is required, so empty input is rejected first.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), 
                    "Data contains less than the minimum number of bytes for UiGetNoiseReductionControlStateV1");
            }

            byte length = bytes.Array[bytes.Offset];
            // The reply must span 1 + length bytes; for example, [2, 5] throws.
            if (bytes.Count < (length + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "The aid returned insufficient data for UiGetNoiseReductionControlStateV1");
            }

            // decode Flags field.
            byte flags = bytes.Count < 2 ? (byte)0 : bytes.Array[bytes.Offset + 1];
            // Only the low three bits count, so a byte of 0x0D (13) gives 13 & 7 = 5. As with
            // Flags, presence is judged by the total segment count.
            MnrBnrNoiseReductionStrengthSettings strength = (MnrBnrNoiseReductionStrengthSettings)(bytes.Count < 3 ? 0 : (byte) (bytes.Array[bytes.Offset + 2] & 7));
            // define remaining bytes.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            // For example, [2, 0x80, 0x0D, 0xFF] gives Flags 128, Strength 5 and remainder [0xFF],
            // because the remainder starts after 1 + length bytes.
            return (length, flags, strength);
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("UiGetNoiseReductionControlStateV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Flags: {Flags}");
            sb.Append($", Strength: {Strength}");
            // The dump lists only the consumed bytes, not any trailing data.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")})");
            return sb.ToString();
        }
        public IReadOnlyList<byte> GetBytes()
        {
            // The returned segment refers to the caller's array and is not a copy.
            return _rawBytes;
        }
    }
}

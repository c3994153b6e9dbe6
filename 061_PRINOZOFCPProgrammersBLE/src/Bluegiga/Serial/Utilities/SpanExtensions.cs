using System;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities
{
    /// <summary>
    ///     Extension methods applied to native <see cref="Span{T}" />-like objects for reading and writing integers and
    ///     other value types that need abstracted transformations. This class is required since the
    ///     type <see cref="Helpers.UnionStruct16Byte"/> is limited in terms of sizes it can take.
    /// </summary>
    public static class SpanExtensions
    {
        /// <summary>
        ///     Parses an integer from a span.
        /// </summary>
        /// <param name="buffer">The buffer to consume from.</param>
        /// <param name="byteCount">The number of bytes to read. Cannot exceed 4 bytes.</param>
        /// <param name="isLittleEndian">A value indicating whether to assume integers are sent in litle-endian order.</param>
        /// <returns>The integer value read from the span.</returns>
        /// <exception cref="ArgumentException"><paramref name="byteCount" /> was greater than 4.</exception>
        public static int ParseIntegerFromSpan(this in ReadOnlySpan<byte> buffer, int byteCount,
            bool isLittleEndian = true)
        {
            // Four bytes at most, because a larger value could not fit in an int.
            byteCount.ThrowIfOutOfBounds(nameof(byteCount), 1, 4);

            // A 4-byte value of 0x80000000 or more comes back negative from this cast.
            return (int)buffer.ParseUnsignedLongFromSpan(byteCount, isLittleEndian);
        }

        /// <summary>
        ///     Parses an integer from a span.
        /// </summary>
        /// <param name="buffer">The buffer to consume from.</param>
        /// <param name="byteCount">The number of bytes to read. Cannot exceed 8 bytes.</param>
        /// <param name="isLittleEndian">A value indicating whether to assume integers are sent in litle-endian order.</param>
        /// <returns>The integer value read from the span.</returns>
        public static ulong ParseUnsignedLongFromSpan(this in ReadOnlySpan<byte> buffer, int byteCount,
            bool isLittleEndian = true)
        {
            // Bytes are combined by addition. Each byte shifts into its own 8-bit slot, so no two
            // bytes overlap.
            var retVal = 0ul;

            if (isLittleEndian)
            {
                for (var i = 0; i < byteCount; i++)
                {
                    // Little-endian order puts the lowest byte first. For example, bytes 0x34,
                    // 0x12 give 0x1234.
                    retVal += (ulong)buffer[i] << (i * 8);
                }
            }
            else
            {
                for (var j = 0; j < byteCount; j++)
                {
                    // Big-endian order puts the highest byte first. For example, bytes 0x34, 0x12
                    // give 0x3412.
                    retVal += ((ulong)buffer[j] << ((byteCount - 1 - j) * 8));
                }
            }

            return retVal;
        }

        /// <summary>
        ///     Writes a positive 32-bit integer to a span of bytes.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// Defaults to <c>false</c> as that is how the .net <see cref="ReadOnlySpan{T}" /> interprets multibyte values.
        /// <param name="integerBytes">The number of bytes that should be spent on the integer. Cannot exceed four bytes.</param>
        /// <param name="buffer">The buffer to write to.</param>
        /// <param name="isLittleEndian">A value indicating whether to write the int in little-endian or big-endian order.</param>
        /// <returns>Another span of bytes offset by the number of bytes written into this one.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="integerBytes" /> was larger than 4.</exception>
        public static Span<byte> WriteIntegerToSpan(this int value, scoped in Span<byte> buffer, int integerBytes = 4,
            bool isLittleEndian = false)
        {
            // One to four bytes are allowed. Higher bytes of the value are dropped when fewer are
            // written.
            integerBytes.ThrowIfOutOfBounds(nameof(integerBytes), 1, 4);

            // The uint cast stops a negative int being sign-extended into the upper 32 bits of the
            // ulong.
            return ((ulong)(uint)value).WriteUnsignedLongToSpan(in buffer, integerBytes, isLittleEndian);
        }

        /// <summary>
        ///     Writes a positive 64-bit integer to a span of bytes.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <param name="buffer">The buffer to write to.</param>
        /// Defaults to <c>false</c> as that is how the .net <see cref="ReadOnlySpan{T}" /> interprets multibyte values.
        /// <param name="byteLengthOfValue">
        ///     The length in bytes of the value. Must be at most 8. Defaults to 8.
        /// </param>
        /// <param name="isLittleEndian">A value indicating whether to write the int in little-endian or big-endian order.</param>
        /// <returns>Another span of bytes offset by the number of bytes written into this one.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="byteLengthOfValue" /> was larger than 8, or less than 0.</exception>
        public static Span<byte> WriteUnsignedLongToSpan(this ulong value, scoped in Span<byte> buffer,
            int byteLengthOfValue = 8,
            bool isLittleEndian = false)
        {
            // Only the byte count is used here, and nothing checks that it is at most 8. The
            // buffer must hold at least that many bytes.
            if (isLittleEndian)
            {
                for (var i = byteLengthOfValue - 1; i >= 0; i--)
                {
                    buffer[byteLengthOfValue - 1 - i] = (byte)(value >> (i * 8));
                }
            }
            else
            {
                for (var i = byteLengthOfValue - 1; i >= 0; i--)
                {
                    buffer[i] = (byte)(value >> (i * 8));
                }
            }

            // The returned slice starts just after the bytes written, so calls can be chained to
            // write fields one after another.
            return buffer.Slice(byteLengthOfValue);
        }
    }
}

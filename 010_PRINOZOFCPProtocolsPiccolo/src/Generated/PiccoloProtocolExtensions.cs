/*
 * Supplies stateless extension helpers for the generated Piccolo code. It has inclusive range
 * checks that throw ArgumentOutOfRangeException, an array null check, and wrappers that widen
 * small integers to the int big-endian conversion. It also encodes and decodes fixed-point values
 * through a temporary DoubleElementDefinition, reads 24-bit values padded to four bytes, slices
 * sequences and ArraySegments, and compares protocol versions. That comparison orders minor
 * numbers by a fixed list rather than by value.
 */
using System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public static partial class PiccoloProtocolExtensions
    {
        #region Range checks

        /// <summary>
        /// Bounds are inclusive and min is tested first. The value is returned unchanged so a check
        /// can wrap an expression: with min 0 and max 5, a value of 5 passes and 6 throws naming
        /// parameterName.
        /// </summary>
        public static short ThrowIfOutOfBounds(this short value, string parameterName, short min, short max)
        {
            if (value < min)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be less than {min}"));
            }
            if (value > max)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be greater than {max}"));
            }
            return value;
        }
        
        public static ushort ThrowIfOutOfBounds(this ushort value, string parameterName, ushort min, ushort max)
        {
            if (value < min)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be less than {min}"));
            }
            if (value > max)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be greater than {max}"));
            }
            return value;
        }
        
        public static uint ThrowIfOutOfBounds(this uint value, string parameterName, uint min, uint max)
        {
            if (value < min)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be less than {min}"));
            }
            if (value > max)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be greater than {max}"));
            }
            return value;
        }
        
        public static byte ThrowIfOutOfBounds(this byte value, string parameterName, byte min, byte max)
        {
            if (value < min)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be less than {min}"));
            }
            if (value > max)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be greater than {max}"));
            }
            return value;
        }
        
        /// <summary>The same check for a frame's own property, which has no parameter name to report.</summary>
        public static byte ThrowIfOutOfBounds(this byte value, byte min, byte max) => value.ThrowIfOutOfBounds(nameof(value), min, max);

        public static sbyte ThrowIfOutOfBounds(this sbyte value, string parameterName, sbyte min, sbyte max)
        {
            if (value < min)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be less than {min}"));
            }
            if (value > max)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Value cannot be greater than {max}"));
            }
            return value;
        }
        
        #endregion
        
        /// <summary>
        /// Only null is rejected; an empty array passes.
        /// </summary>
        public static void ThrowIfNull<T>(this T[] array, string parameterName)
        {
            if (array == null)
            {
                throw new ArgumentNullException(FormattableString.Invariant($"{parameterName}"), "Argument is null.");
            }
        }

        public static readonly ArraySegment<byte> EmptyByteArray = new ArraySegment<byte>(new byte[] { });

        public const int BitByteWidth = 8;

        /// <summary>Field widths in bytes, as the generated classes pass them to ToBigEndianBytes.</summary>
        public static class Sizes
        {
            public const int byteLength1 = 1;
            public const int byteLength2 = 2;
        }

        // Big endian conversions
        
        public static byte[] ToBigEndianBytes(this byte value, int size = 1)
        {
            // Widens to int and defers to the int overload, so the byte count and order come from
            // that overload, with size defaulting to one byte.
            return ((int)value).ToBigEndianBytes(size);
        }
        
        public static byte[] ToBigEndianBytes(this short value, int wordSize)
        {
            // Widening a short to int keeps the sign, so -2 arrives as int -2 and not 65534;
            // cutting it to wordSize is left to the int overload.
            return ((int)value).ToBigEndianBytes(wordSize);
        }
        
        public static byte[] ToBigEndianBytes(this ushort value, int wordSize = 2)
        {
            return ((int)value).ToBigEndianBytes(wordSize);
        }

        // Fixed-point parameters
        
        private static void DiscardDoubleOutOfRange(IElementDefinition sender, OutOfRangeOperation operation, object value, object minValue, object maxValue)
        {
        }

        public static byte[] ToFixedPointBytes(this double parameterValue, double minimumValue, double maximumValue, bool isSigned, int totalIntegerBits, int totalFractionalBits)
        {
            // A throwaway definition built on each call from the range, the sign flag and the bit
            // counts, with the bit counts narrowed to byte and the four leading arguments passed
            // as zero.
            var parameter = new DoubleElementDefinition(0, 0, 0, 0, minimumValue, maximumValue, isSigned ? (byte)1 : (byte)0, (byte)totalIntegerBits, (byte)totalFractionalBits, false);
            var encodedValue = new List<byte>(parameter.EncodeValue(parameterValue, DiscardDoubleOutOfRange));
            // Keeps only the trailing SizeInBytes bytes of the encoding: a four-byte result with
            // SizeInBytes 2 drops its first two bytes.
            return encodedValue.Skip(encodedValue.Count - parameter.SizeInBytes).ToArray();
        }
        
        public static double GetDoubleFromFixedPointBytes(this IReadOnlyList<byte> bytes, int byteIndex, double minimumValue, double maximumValue, bool isSigned, int totalIntegerBits, int totalFractionalBits)
        {
            var parameter = new DoubleElementDefinition(0, 0, 0, 0, minimumValue, maximumValue, isSigned ? (byte)1 : (byte)0, (byte)totalIntegerBits, (byte)totalFractionalBits, false);
            // Reads ceil((integer + fractional + sign) / 8) bytes, but at least one. A signed
            // value with 7 integer and 8 fractional bits gives 2 bytes, an unsigned 12 + 0 gives
            // 1.5, rounded up to 2, and zero bits give 1.
            var valueBytes = bytes.Skip(byteIndex).Take(Math.Max(1, (int)Math.Ceiling((totalIntegerBits + totalFractionalBits + (isSigned ? 1 : 0)) / 8.0))).ToArray();
            return parameter.DecodeValue(valueBytes, DiscardDoubleOutOfRange);
        }

        // Special int24 functions
        
        public static int GetInt24(this IReadOnlyList<byte> bytes, int byteIndex, bool isBigEndian = true)
        {
            // Takes up to three bytes and zero-pads to four, at the front for big endian and at
            // the end for little endian, so the added byte is the high one. Big-endian 0x12 0x34
            // 0x56 becomes 0x00123456, and three 0xFF bytes give 16777215 rather than -1.
            var itemBytes = new List<byte>();
            itemBytes.AddRange(bytes.Skip(byteIndex).Take(3));
            while (itemBytes.Count < 4)
            {
                // Pad with zeros
                if (isBigEndian)
                {
                    // Add at beginning
                    itemBytes.Insert(0, 0);
                }
                else
                {
                    itemBytes.Add(0);
                }
            }
            return itemBytes.GetInt(0, isBigEndian);
        }
        
        public static uint GetUInt24(this IReadOnlyList<byte> bytes, int byteIndex, bool isBigEndian = true)
        {
            // Same padding as GetInt24 but read as a uint, so the result is at most 16777215 when
            // three bytes are present.
            var itemBytes = new List<byte>();
            itemBytes.AddRange(bytes.Skip(byteIndex).Take(3));
            while (itemBytes.Count < 4)
            {
                // Pad with zeros
                if (isBigEndian)
                {
                    // Add at beginning
                    itemBytes.Insert(0, 0);
                }
                else
                {
                    itemBytes.Add(0);
                }
            }
            return itemBytes.GetUInt32(0, isBigEndian);
        }
        
        
        // Other functions

        public static IEnumerable<T> TakeRange<T>(this IEnumerable<T> enumerable, int start, int end)
        {
            // End is exclusive: start 2 and end 5 yield items 2, 3 and 4, and an end below start
            // makes Take return nothing.
            return enumerable.Skip(start).Take(end - start);
        }
        
        public static IEnumerable<T> TakeAndEnsureLength<T>(this IEnumerable<T> enumerable, int expectedLength)
        {
            // Truncates longer input and pads shorter input with default(T): two items with
            // expectedLength 4 gain two defaults, which are zeros for bytes.
            var temp = new List<T>(expectedLength);
            temp.AddRange(enumerable.Take(expectedLength));
            if (temp.Count < expectedLength)
            {
                temp.AddRange(new T[expectedLength - temp.Count]);
            }
            return temp;
        }
        
        public static IEnumerable<T> TakeRange<T>(this IEnumerable<T> enumerable, uint start, uint end)
        {
            // The subtraction is done in uint, so an end below start wraps: start 5 and end 3 give
            // 4294967294, which casts to int -2, and Take yields nothing.
            return enumerable.Skip((int)start).Take((int)(end - start));
        }
        
        /// <summary>
        /// The part of the segment after its first offset items, over the same array, so a caller can
        /// tell from the Offset how much was consumed; past the end it is empty, as Enumerable.Skip is.
        /// </summary>
        public static ArraySegment<T> Skip<T>(this ArraySegment<T> segment, int offset)
        {
            // Clamps the offset into 0..Count: -3 skips nothing, and 10 on a 4-item segment skips
            // all 4, leaving an empty segment at the end of the range.
            var skipped = Math.Min(Math.Max(offset, 0), segment.Count);
            return new ArraySegment<T>(segment.Array, segment.Offset + skipped, segment.Count - skipped);
        }

        /// <summary>The first count items of the segment (all of them if it is shorter), over the same array.</summary>
        public static ArraySegment<T> Take<T>(this ArraySegment<T> segment, int count) =>
            new ArraySegment<T>(segment.Array, segment.Offset, Math.Min(Math.Max(count, 0), segment.Count));

        public static ArraySegment<T> SliceArray<T>(this ArraySegment<T> array, int index, int count)
        {
            // Copies into a new array, so the result shares no storage with the source. The index
            // counts from the segment's Offset, and reads are limited by the underlying array's
            // length, not by the segment's Count.
            var slice = new T[count];
            for (var i = 0; i < count; i++)
            {
                slice[i] = array.Array[array.Offset + index + i];
            }
            return new ArraySegment<T>(slice);
        }
        
        public static ArraySegment<T> SliceArray<T>(this IReadOnlyList<T> array, int start, int length)
        {
            var slice = new T[length];
            for (var i = 0; i < length; i++)
            {
                slice[i] = array[start + i];
            }
            return new ArraySegment<T>(slice);
        }

        /// <summary>
        /// Order of minor version numbers for CompareProtocolVersions: the position in this list,
        /// not the numeric value, decides which version is newer.
        /// </summary>
        private static readonly List<int> _sortedBranchIds = new List<int>(new [] { 4,6,5,8,7,11,10,16,23,9,12,14,15,18,19,21,22,20 });
        
        public static int CompareProtocolVersions(this Version v1, Version v2)
        {
            var result = v1.Major.CompareTo(v2.Major);
            if (result != 0)
            {
                return result;
            }
            // Minor numbers compare by list index: 23 (index 8) sorts after 16 (index 7) and
            // before 9 (index 9). A minor not in the list gets IndexOf -1 and sorts before every
            // listed one.
            result = _sortedBranchIds.IndexOf(v1.Minor).CompareTo(_sortedBranchIds.IndexOf(v2.Minor));
            if (result != 0)
            {
                return result;
            }
            // Build and Revision are -1 when a Version omits them, so 1.4 sorts before 1.4.0.
            result = v1.Build.CompareTo(v2.Build);
            if (result != 0)
            {
                return result;
            }
            return v1.Revision.CompareTo(v2.Revision);
        }
    }
}

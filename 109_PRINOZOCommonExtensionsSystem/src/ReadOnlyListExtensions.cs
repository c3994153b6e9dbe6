/*
 * Projection and byte-decoding helpers for read-only lists. The Select and Zip helpers size their
 * output from Count up front and fill it by index, calling the selector once per item in order.
 * The Get methods check that enough bytes remain from byteIndex and then share ConvertBytesToInt,
 * which assembles two or four bytes into an int in big- or little-endian order. The 16-bit readers
 * cast the result down, and GetUInt32 reinterprets it through ToMobileCompliantUInt.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.Extensions.System
{
    public static class ReadOnlyListExtensions
    {
        public static IReadOnlyList<TResult> SelectToReadOnlyList<TSource, TResult>(this IReadOnlyList<TSource> list, Func<TSource, TResult> selector)
        {
            // The result is backed by a new array, so later changes to list do not show in it.
            return list.SelectToArray(selector);
        }

        public static TResult[] SelectToArray<TSource, TResult>(this IReadOnlyList<TSource> list, Func<TSource, TResult> selector)
        {
            list.ThrowIfNull(nameof(list));
            selector.ThrowIfNull(nameof(selector));

            var returnValue = new TResult[list.Count];

            for (var i = 0; i < list.Count; i++)
            {
                returnValue[i] = selector(list[i]);
            }

            return returnValue;
        }

        public static List<TResult> SelectToList<TSource, TResult>(this IReadOnlyList<TSource> list, Func<TSource, TResult> selector)
        {
            list.ThrowIfNull(nameof(list));
            selector.ThrowIfNull(nameof(selector));

            var returnValue = new List<TResult>(list.Count);

            for (var i = 0; i < list.Count; i++)
            {
                returnValue.Add(selector(list[i]));
            }

            return returnValue;
        }

        public static TResult[] ZipToArray<TFirst, TSecond, TResult>(this IReadOnlyList<TFirst> firstList, IReadOnlyList<TSecond> secondList, Func<TFirst, TSecond, TResult> resultSelector)
        {
            firstList.ThrowIfNull(nameof(firstList));
            secondList.ThrowIfNull(nameof(secondList));
            resultSelector.ThrowIfNull(nameof(resultSelector));

            // Items beyond the shorter list are ignored: counts 3 and 5 give 3 results.
            var minCount = Math.Min(firstList.Count, secondList.Count);
            var returnValue = new TResult[minCount];

            for (var i = 0; i < minCount; i++)
            {
                returnValue[i] = resultSelector(firstList[i], secondList[i]);
            }

            return returnValue;
        }

        public static int GetInt(this IReadOnlyList<byte> list, int byteIndex, bool isBigEndian = true)
        {
            // Example: a 6-byte list accepts byteIndex 0 through 2 here.
            if ((byteIndex + 4) > list.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(list), FormattableString.Invariant($"Expected 4 bytes starting from index {byteIndex}, but list is of size {list.Count}."));
            }

            return list.ConvertBytesToInt(byteIndex: byteIndex, length: 4, isBigEndian: isBigEndian);
        }

        public static short GetShort(this IReadOnlyList<byte> list, int byteIndex, bool isBigEndian = true)
        {
            if ((byteIndex + 2) > list.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(list), FormattableString.Invariant($"Expected 2 bytes starting from index {byteIndex}, but list is of size {list.Count}."));
            }

            // The cast keeps the low 16 bits, so big-endian bytes FF FE read as -2.
            return (short)list.ConvertBytesToInt(byteIndex: byteIndex, length: 2, isBigEndian: isBigEndian);
        }

        public static ushort GetUInt16(this IReadOnlyList<byte> list, int byteIndex, bool isBigEndian = true)
        {
            if ((byteIndex + 2) > list.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(list), FormattableString.Invariant($"Expected 2 bytes starting from index {byteIndex}, but list is of size {list.Count}."));
            }

            return (ushort)list.ConvertBytesToInt(byteIndex: byteIndex, length: 2, isBigEndian: isBigEndian);
        }

        public static uint GetUInt32(this IReadOnlyList<byte> list, int byteIndex, bool isBigEndian = true)
        {
            if ((byteIndex + 4) > list.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(list), FormattableString.Invariant($"Expected 4 bytes starting from index {byteIndex}, but list is of size {list.Count}."));
            }

            // A negative int keeps its bit pattern as a uint: bytes FF FF FF FF give -1, which
            // becomes 4294967295.
            return list.ConvertBytesToInt(byteIndex: byteIndex, length: 4, isBigEndian: isBigEndian).ToMobileCompliantUInt();
        }

        private static int ConvertBytesToInt(this IReadOnlyList<byte> array, int byteIndex, int length, bool isBigEndian)
        {
            var returnValue = 0;
            var end = byteIndex + length;

            if (isBigEndian)
            {
                for (var i = byteIndex; i < end; i++)
                {
                    // The first byte gets the highest shift. For bytes 12 34 at index 0 with
                    // length 2, end is 2 and the shifts are 8 then 0, giving 0x1234.
                    returnValue |= array[i] << (((end - i) - 1) * 8);
                }
            }
            else
            {
                var shiftBits = length - 1;

                // The walk runs from the last byte down, giving it the highest shift, so bytes 34
                // 12 give 0x1234. With length 4, a top byte of 0x80 or more makes the int
                // negative.
                for (var i = end - 1; i >= byteIndex; i--)
                {
                    returnValue |= array[i] << (shiftBits * 8);
                    shiftBits--;
                }
            }

            return returnValue;
        }
    }
}

/*
 * Overwrites every slot of a list with one value, and skips items by indexing into an IList
 * instead of enumerating past them.
 */
using System.Collections.Generic;

namespace PRINOZO.Common.Extensions.System
{
    public static class ListExtensions
    {
        public static void FillWith<T>(this IList<T> list, T value)
        {
            for (var i = 0; i < list.Count; i++)
            {
                list[i] = value;
            }
        }

        public static IEnumerable<T> QuickSkip<T>(this IList<T> source, int count)
        {
            source.ThrowIfNull(nameof(source));
            // A count of zero or less returns source itself. The iterator reads Count on every
            // step, so changes to the list during enumeration are seen.
            return (count > 0) ? source.QuickSkipIterator(count) : source;
        }

        private static IEnumerable<T> QuickSkipIterator<T>(this IList<T> source, int count)
        {
            for (var index = count; index < source.Count; index++)
            {
                yield return source[index];
            }
        }
    }
}

/*
 * Typed overload that casts the result of EnumerableExtensions.ThrowIfNullOrEmpty back to
 * IReadOnlyCollection<T> so calls can be chained.
 */
using System.Collections.Generic;

namespace PRINOZO.Common.Extensions.System
{
    public static class ReadOnlyCollectionExtensions
    {
        public static IReadOnlyCollection<T> ThrowIfNullOrEmpty<T>(this IReadOnlyCollection<T> collection, string parameterName)
        {
            return (IReadOnlyCollection<T>)EnumerableExtensions.ThrowIfNullOrEmpty(collection, parameterName);
        }
    }
}

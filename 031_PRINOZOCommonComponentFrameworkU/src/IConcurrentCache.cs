using System;
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A bounded cache for concurrent use; the oldest entries are evicted once it is full.
    /// </summary>
    public interface IConcurrentCache<TKey, TValue>
    {
        int Capacity { get; }

        IEqualityComparer<TKey> EqualityComparer { get; }

        TValue AddOrGetExisting(TKey key, Func<TValue> valueFactory);

        bool TryGetValue(TKey key, out TValue value);
    }
}

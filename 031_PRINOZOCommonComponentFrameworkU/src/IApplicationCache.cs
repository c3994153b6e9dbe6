using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Named caches shared by the whole application; the first request for a name creates it.
    /// </summary>
    public interface IApplicationCache
    {
        IConcurrentCache<TKey, TValue> GetCache<TKey, TValue>(string cacheName, int capacity = Caching.ApplicationCacheExtensions.DefaultCapacity);

        IConcurrentCache<TKey, TValue> GetCache<TKey, TValue>(string cacheName, int capacity, IEqualityComparer<TKey> equalityComparer);
    }
}

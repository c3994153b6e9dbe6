/*
 * Hands out named caches, one instance per name for the whole process, through a shared instance
 * and a dictionary keyed by name. GetCache wraps creation in a Lazy, registers it with TryAdd, and
 * reads Value only from whichever Lazy won the registration, so the cache is built once per name.
 * CreateConcurrentCache is the one creation point, and derived classes can override it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    public class ApplicationCache : IApplicationCache
    {
        private static ApplicationCache _common;

        /// <summary>
        /// Shared instance, created on first access through ThreadSafe.LazyInit; the constructor is
        /// protected, so other code reaches this class through this property or through a subclass.
        /// </summary>
        public static IApplicationCache Common => ThreadSafe.LazyInit(ref _common, () => new ApplicationCache());

        /// <summary>
        /// Maps each cache name to a boxed Lazy of IConcurrentCache&lt;TKey,TValue&gt;; the type
        /// arguments are lost here and restored by the cast in GetCache.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _namedCaches = new ConcurrentDictionary<string, object>();

        protected ApplicationCache()
        {
        }

        protected virtual IConcurrentCache<TKey, TValue> CreateConcurrentCache<TKey, TValue>(string cacheName,
                                                                                             int capacity,
                                                                                             IEqualityComparer<TKey> equalityComparer)
        {
            return new ConcurrentCache<TKey, TValue>(cacheName, capacity, equalityComparer);
        }

        /// <summary>
        /// Uses EqualityComparer&lt;TKey&gt;.Default, so keys are compared with their own Equals
        /// and GetHashCode.
        /// </summary>
        public IConcurrentCache<TKey, TValue> GetCache<TKey, TValue>(string cacheName, int capacity = Caching.ApplicationCacheExtensions.DefaultCapacity)
        {
            return GetCache<TKey, TValue>(cacheName, capacity, EqualityComparer<TKey>.Default);
        }

        public IConcurrentCache<TKey, TValue> GetCache<TKey, TValue>(string cacheName,
                                                                     int capacity,
                                                                     IEqualityComparer<TKey> equalityComparer)
        {
            if (string.IsNullOrEmpty(cacheName))
            {
                throw new ArgumentException("Argument is null or empty. The cache name must be unique application-wide.", "cacheName");
            }

            equalityComparer.ThrowIfNull(nameof(equalityComparer));

            // Cannot use GetOrAdd because the cache delegate might be executed more than once, leading to unrelated instances of the same cache.
            Lazy<IConcurrentCache<TKey, TValue>> lazyCache =
                new Lazy<IConcurrentCache<TKey, TValue>>(() => CreateConcurrentCache<TKey, TValue>(cacheName,
                                                                                                   capacity,
                                                                                                   equalityComparer));

            // When the name is already taken, this call's capacity and comparer are ignored and
            // the registered cache is returned; if that name was registered with different TKey or
            // TValue, the cast below throws InvalidCastException.
            if (!_namedCaches.TryAdd(cacheName, lazyCache))
            {
                // Another thread has added this cache meanwhile. Just pick it up from the dictionary.
                lazyCache = (Lazy<IConcurrentCache<TKey, TValue>>)_namedCaches[cacheName];
            }

            // Lazy's default thread-safety mode runs the factory once even when several threads
            // read Value together, and a Lazy that lost the TryAdd is dropped without building
            // anything. A capacity below 1 surfaces here, because ConcurrentCache's constructor
            // throws ArgumentOutOfRangeException.
            return lazyCache.Value;
        }
    }
}

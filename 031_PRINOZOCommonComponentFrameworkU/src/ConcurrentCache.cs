using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A cache that allows insertion and retrieval of items from multiple threads.
    /// All locking is lock-free, since it is based on <see cref="ConcurrentDictionary{TKey,TValue}"/> (which uses lock-free 
    /// read operations). 
    /// 
    /// Compared to <see cref="ConcurrentDictionary{TKey,TValue}"/>, this class has bounded capacity (which can be configured
    /// with the <see cref="ConcurrentCache{TKey,TValue}(string,int,IEqualityComparer{TKey})"/> constructor). If the cache's
    /// capacity gets saturated, older items are evicted as new items are
    /// added. The order of insertion is not modified when retrieving items from the cache.
    /// </summary>
    /// <typeparam name="TKey">The type of key that can be used to access cache entries.</typeparam>
    /// <typeparam name="TValue">The type of the values stored in the cache.</typeparam>
    public class ConcurrentCache<TKey, TValue> : IConcurrentCache<TKey, TValue>
    {
        /// <summary>
        /// The state lives in a nested class so that its Count field can be passed by ref to
        /// Interlocked.
        /// </summary>
        private readonly Cache _cache;

        internal ConcurrentCache(string cacheName, int capacity, IEqualityComparer<TKey> equalityComparer)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), capacity, "Capacity must be greater than zero.");
            }

            _cache = new Cache(cacheName, capacity, equalityComparer);
        }

        /// <summary>
        /// The maximum number of entries the cache holds before older entries are evicted.
        /// </summary>
        public int Capacity => _cache.Capacity;

        /// <summary>
        /// The equality comparer that is used to compare cache entry keys.
        /// </summary>
        public IEqualityComparer<TKey> EqualityComparer => _cache.EqualityComparer;

        /// <summary>
        /// Adds a cache entry or returns an existing cache entry's <see cref="Value"/>.
        /// Newly added entries are enqueued in a queue that controls the order of
        /// eviction when the cache's capacity is saturated.
        /// </summary>
        /// <param name="key">The cache entry key.</param>
        /// <param name="valueFactory">The non-<c>null</c> value factory for the cache entry.</param>
        /// <returns>The existing or created value corresponding to the cache entry.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is <c>null</c> or <paramref name="valueFactory"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// A valid cache entry could not be returned or inserted.
        /// </exception>
        public TValue AddOrGetExisting(TKey key, Func<TValue> valueFactory)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key),  FormattableString.Invariant($"Cannot access an entry in the '{_cache.Name}' cache using a null key of type {typeof(TKey).Name}"));
            }

            // A Lazy wrapper means the factory runs at most once for the stored entry, even if
            // several threads race in GetOrAdd. Lazies that lose the race are never read.
            var lazyFactory = new Lazy<TValue>(valueFactory);
            // This three-argument GetOrAdd is an extension method. wasAdded tells this call
            // whether it inserted the entry and therefore owns it for enqueueing.
            Lazy<TValue> lazyResult = _cache.Dictionary.GetOrAdd(key, lazyFactory, out bool wasAdded);
            TValue result;
            try
            {
                // The factory runs here, outside the dictionary, so other callers reading this
                // Lazy wait for it or see the same exception.
                result = lazyResult.Value;
            }
            catch (Exception e)
            {
                // GetOrAdd() does not add a cache entry if a valueFactory throws an exception.
                ((IDictionary<TKey, Lazy<TValue>>)_cache.Dictionary).Remove(key);
                throw new InvalidOperationException(FormattableString.Invariant($"Could not add an entry to the '{_cache.Name}' cache because the value factory threw an exception."), e);
            }

            // Only the inserting call enqueues the key. This keeps each key in the eviction queue
            // once per insertion, so entries are evicted in insertion order.
            if (wasAdded)
            {
                // The entry was added by THIS call; enqueue the entry.
                EnqueueCacheEntry(key);
            }

            return result;
        }

        /// <summary>
        /// Tries to retrieve <paramref name="value"/> from the cache using a <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The cache entry key.</param>
        /// <param name="value">The value associated with the found entry, if the key exists; the default value of <see cref="TValue"/> otherwise.</param>
        /// <returns><c>true</c> if an entry was found, <c>false</c> otherwise.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // Reading the value may block while another thread's factory is still running, and it
            // rethrows if that factory failed.
            value = default;
            if (_cache.Dictionary.TryGetValue(key, out Lazy<TValue> lazyResult))
            {
                value = lazyResult.Value;
                return true;
            }

            return false;
        }

        private void EnqueueCacheEntry(TKey key)
        {
            _cache.RecentlyAddedKeys.Enqueue(key);

            // Since we are using best-effort approach here, we can allow the cache to grow larger than its capacity.
            if (_cache.IsSaturated)
            {
                // Remove the oldest entry, e.g.: remove one and add one.
                EvictOldestCacheEntry();
            }
            else if (Interlocked.Increment(ref _cache.Count) > _cache.Capacity)
            {
                _cache.IsSaturated = true;
                EvictOldestCacheEntry();
            }
        }

        private void EvictOldestCacheEntry()
        {
            // An entry removed because its factory failed still has its key in the queue. Evicting
            // that key does nothing, and a live key with the same value could be removed in its
            // place.
            _cache.RecentlyAddedKeys.TryDequeue(out TKey oldestKey);
            _cache.Dictionary.TryRemove(oldestKey, out _);
        }

        private class Cache
        {
            public readonly string Name;
            public readonly int Capacity;
            public readonly IEqualityComparer<TKey> EqualityComparer;
            public int Count;
            /// <summary>
            /// This flag is not volatile, so another thread may see it late and take the
            /// Interlocked branch once more. The result is only one extra eviction.
            /// </summary>
            public bool IsSaturated;
            public readonly ConcurrentDictionary<TKey, Lazy<TValue>> Dictionary;
            public readonly ConcurrentQueue<TKey> RecentlyAddedKeys = new ConcurrentQueue<TKey>();

            public Cache(string name, int capacity, IEqualityComparer<TKey> equalityComparer)
            {
                Name = name;
                Capacity = capacity;
                EqualityComparer = equalityComparer;
                Dictionary = new ConcurrentDictionary<TKey, Lazy<TValue>>(equalityComparer);
            }
        }
    }
}

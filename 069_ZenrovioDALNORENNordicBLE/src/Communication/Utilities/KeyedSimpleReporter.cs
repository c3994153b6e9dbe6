/*
 * Forwards values to IProgress listeners registered by key. Each key is wrapped in FilterableKey
 * together with a broadcast flag, but the dictionary compares only the wrapped K, so each K holds
 * one listener. Keyed reports scan every entry, and broadcasts reach the entries whose flag is
 * set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities
{
    public class KeyedSimpleReporter<K, T> : IReporterKeyed<K, T>
        where K : IComparable<K>
    {
        public KeyedSimpleReporter()
        {

        }
        /// <summary>
        /// The comparer matches by K.CompareTo and hashes with K.GetHashCode, so keys that compare
        /// equal must also hash equal for lookups and removals to find them.
        /// </summary>
        private ConcurrentDictionary<FilterableKey, IProgress<T>> _subscribedEndpoints = 
            new ConcurrentDictionary<FilterableKey, IProgress<T>>(new SimpleEqualityComparer());
        
        #region IReporterKeyed<K,T>

        /// <summary>
        /// TryAdd returns false when the key is already registered, whatever its broadcast flag;
        /// the existing listener stays in place.
        /// </summary>
        public bool RegisterIProgress(K key, IProgress<T> progress, bool acceptBroadcasts)
        {
            return _subscribedEndpoints.TryAdd(new FilterableKey(key, acceptBroadcasts), progress);
        }

        public bool RemoveIProgress(K key)
        {
            // The K converts implicitly to a FilterableKey; the broadcast flag that conversion
            // sets plays no part in matching.
            return _subscribedEndpoints.TryRemove(key, out var _);
        }

        public virtual void ReportToRegisteredListeners(K key, T progEvent)
        {
            foreach (var item in _subscribedEndpoints)
            {
                // A linear scan where an entry reports only when its key compares equal; for
                // example, reporting to key 5 reaches the single listener registered under 5.
                if ((item.Key?.CompareTo(key) ?? -1) == 0)
                {
                    item.Value?.Report(progEvent);
                }
            }
        }
        public virtual void BroadcastToListeners(T progEvent)
        {
            foreach (var item in _subscribedEndpoints)
            {
                if (item.Key?.AcceptBroadcasts ?? false)
                {
                    item.Value?.Report(progEvent);
                }
            }

        }

        /// <summary>
        /// Always returns false and leaves every broadcast flag as it was registered.
        /// </summary>
        public bool SetBroadcastFilter(K key, bool acceptBroadcasts)
        {
            return false;
        }
        #endregion

        private class SimpleEqualityComparer : IEqualityComparer<FilterableKey>
        {
            public bool Equals(FilterableKey x, FilterableKey y)
            {
                return x.Key.CompareTo(y.Key) == 0;
            }

            public int GetHashCode(FilterableKey obj)
            {
                return obj.Key.GetHashCode();
            }
        }

        private class FilterableKey : IComparable<K>
        {
            public K Key
            {
                get;
                set;
            }

            public int CompareTo(K other)
            {
                return Key.CompareTo(other);
            }

            public FilterableKey(K keyVal, bool acceptBroadcasts)
            {
                Key = keyVal;
                AcceptBroadcasts = acceptBroadcasts;
            }

            public bool AcceptBroadcasts
            {
                get; set;
            }
            public static implicit operator FilterableKey(K other)
            {
                return new FilterableKey(other, true);
            }
        }
    }

}

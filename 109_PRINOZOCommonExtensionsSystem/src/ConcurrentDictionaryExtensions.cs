/*
 * Adds a GetOrAdd that also reports whether the value was inserted, and a default concurrency
 * level scaled by the processor count.
 */
using System;
using System.Collections.Concurrent;

namespace PRINOZO.Common.Extensions.System {
    public static class ConcurrentDictionaryExtensions {
        public static TValue GetOrAdd<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue newValue, out bool added) {
            var addedNewValueToDictionary = true;
            // The update delegate runs only when the key already exists; it keeps the stored value
            // and clears the flag.
            var res = dictionary.AddOrUpdate(key, newValue, (k, existingValue) => {
                addedNewValueToDictionary = false;
                return existingValue;
            });
            added = addedNewValueToDictionary;
            return res;
        }

        const int DefaultConcurrencyMultiplier = 4;
        public static int DefaultConcurrencyLevel => Environment.ProcessorCount * DefaultConcurrencyMultiplier;
    }
}

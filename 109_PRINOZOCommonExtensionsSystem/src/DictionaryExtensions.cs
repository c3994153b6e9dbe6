/*
 * Dictionary helpers for content equality, for appending to per-key lists, and for removing
 * entries chosen by key, by value or by both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Extensions.System {
    public static class DictionaryExtensions {
        public static bool DictionaryEquals<TKey, TValue>(this IDictionary<TKey, TValue> left, IDictionary<TKey, TValue> right,
            IEqualityComparer<TValue> valueComparer = null) {
            if(left == null && right == null) {
                return true;
            }

            if(left == null || right == null) {
                return false;
            }

            if(left.Count != right.Count) {
                return false;
            }

            valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;

            // With the counts already equal, finding every left key in right with an equal value
            // means the key sets match too. Values are compared with valueComparer, which falls
            // back to the default comparer.
            return left.All(kvp => right.TryGetValue(kvp.Key, out var value) && valueComparer.Equals(kvp.Value, value));
        }

        public static void AddOrUpdateList<TKey, TListItem>(this IDictionary<TKey, IList<TListItem>> dictionary, TKey key, TListItem item) {
            if(!dictionary.ContainsKey(key)) {
                // A missing key gets a new list of capacity 1 holding the item; an existing key's
                // stored list is appended to, whatever its list type.
                dictionary.Add(key, new List<TListItem>(1) { item });
            } else {
                dictionary[key].Add(item);
            }
        }

        public static void RemoveWhere<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, TValue, bool> predicate) {
            // Matches are copied to a list first, because removing from a dictionary while
            // enumerating it can throw; the other two removal methods do the same.
            foreach (var kvp in dictionary.Where(kvp => predicate(kvp.Key, kvp.Value)).ToList()) {
                dictionary.Remove(kvp.Key);
            }
        }

        public static void RemoveWhereByValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate) {
            foreach (var kvp in dictionary.Where(kvp => predicate(kvp.Value)).ToList()) {
                dictionary.Remove(kvp.Key);
            }
        }

        public static void RemoveWhereByKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, bool> predicate) {
            foreach (var key in dictionary.Keys.Where(predicate).ToList()) {
                dictionary.Remove(key);
            }
        }
    }
}

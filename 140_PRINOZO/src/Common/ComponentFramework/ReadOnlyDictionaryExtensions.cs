/*
 * Extension that builds a ReadOnlyDictionary from any IDictionary by passing it to that type's
 * constructor.
 */
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework
{
    public static class ReadOnlyDictionaryExtensions
    {
        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }
    }
}

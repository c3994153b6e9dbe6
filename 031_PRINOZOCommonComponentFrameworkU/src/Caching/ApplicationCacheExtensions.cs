using System.Globalization;

namespace PRINOZO.Common.ComponentFramework.Utils.Caching
{
    public static class ApplicationCacheExtensions
    {
        public const int DefaultCapacity = 100;

        /// <summary>
        /// The named cache of the given version: raising the version gives a new, empty cache, so
        /// results cached under an older version are no longer used.
        /// </summary>
        public static IConcurrentCache<TKey, TValue> GetCache<TKey, TValue>(this IApplicationCache applicationCache, string cacheName, int version, int capacity = DefaultCapacity)
        {
            return applicationCache.GetCache<TKey, TValue>(string.Format(CultureInfo.InvariantCulture, "{0}#v{1}", cacheName, version), capacity);
        }
    }
}

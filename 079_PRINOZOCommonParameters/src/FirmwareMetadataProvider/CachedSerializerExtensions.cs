using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public static class CachedSerializerExtensions
    {
        /// <summary>
        /// Reads the file once per key and keeps the result in the named application cache, which
        /// holds up to capacity entries.
        /// </summary>
        public static T DeserializeFromFile<TKey, T>(this ISerializer<T> serializer, string filePath, TKey cacheKey, string cacheName, int capacity, IDirectoryService directoryService, IApplicationCache applicationCache)
        {
            return applicationCache.GetCache<TKey, T>(cacheName, capacity)
                                   .AddOrGetExisting(cacheKey, () => serializer.DeserializeFromFile(filePath, directoryService));
        }
    }
}

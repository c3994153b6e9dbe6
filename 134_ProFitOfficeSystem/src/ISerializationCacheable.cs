/*
 * Lets a SerializationCacheContext attach itself to an object and clear that link on disposal.
 */
namespace ProFit.OfficeSystem
{
    public interface ISerializationCacheable
    {
        SerializationCacheContext CacheContext { get; set; }
    }
}

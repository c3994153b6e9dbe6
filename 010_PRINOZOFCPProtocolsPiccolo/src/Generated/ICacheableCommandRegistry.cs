/*
 * Declares registering a command whose cached response can later be cleared.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ICacheableCommandRegistry
    {
        void RegisterCacheableCommand(ICommandWithCachedResponse command);
    }
}

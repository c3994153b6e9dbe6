/*
 * Declares one operation that discards a command's stored response.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ICommandWithCachedResponse
    {
        void ClearCachedResponse();
    }
}

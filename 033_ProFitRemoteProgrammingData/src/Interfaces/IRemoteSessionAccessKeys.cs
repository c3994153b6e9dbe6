/*
 * Exposes a read-only connection token, session id and API key as strings.
 */
namespace ProFit.RemoteProgramming.Data.Interfaces;

public interface IRemoteSessionAccessKeys
{
    string ConnectionToken { get; }
    string SessionId { get; }
    string ApiKey { get; }
}

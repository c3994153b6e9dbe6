/*
 * Creates a connection manager from a callback that reports whether fitting is recoverable.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IDeviceConnectionManagerFactory
{
    IDeviceConnectionManager GetDeviceConnectionManager(Func<bool> fittingIsRecoverable);
}

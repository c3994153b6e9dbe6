/*
 * A discovered Bluetooth LE device that can be programmed. It carries its discovery information
 * and identity, and can open a connection with given parameters or report its default ones.
 */
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IBleProgrammableDevice : IProgrammableDevice, IPhysicalDeviceConnection, IBleDiscoveryInformation, IHasBleDeviceIdentity
{
    /// <summary>
    /// Parameter names give the interval and timeout in milliseconds and latency in connection
    /// events; latency defaults to 0.
    /// </summary>
    Task<IBleDeviceConnection> OpenAsync(double connectionIntervalMilliseconds, int supervisionTimeoutMilliseconds, int latencyConnectionEvents = 0);

    IBleConnectionParameters DefaultConnectionParameters { get; }
}

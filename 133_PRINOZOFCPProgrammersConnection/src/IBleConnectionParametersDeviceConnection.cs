/*
 * A device link that can connect with a chosen interval, supervision timeout and latency, report
 * the parameters in use, and change them later.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IBleConnectionParametersDeviceConnection : IBleDeviceConnection
{
    Task ConnectAsync(double connectionInterval, int supervisionTimeout, int latency = 0);

    IBleConnectionParameters GetCurrentConnectionParameters();

    Task UpdateConnectionParametersAsync(double connectionInterval, int supervisionTimeout, int latency = 0);
}

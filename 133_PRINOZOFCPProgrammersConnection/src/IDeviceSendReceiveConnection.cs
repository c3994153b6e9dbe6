/*
 * Separate send and receive calls, sync and async, each with an optional I2C address; only async
 * receive also takes a logging switch and a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IDeviceSendReceiveConnection
{
    void Send(IEnumerable<byte> buffer, int? i2CAddress = null);
    Task SendAsync(IEnumerable<byte> buffer, int? i2CAddress = null);
    byte[] Receive(int byteCount, int? i2CAddress = null);
        
    Task<byte[]> ReceiveAsync(int byteCount, 
        int? i2CAddress = null, 
        bool allowLogging = true, 
        CancellationToken cancellationToken = default);
}

/*
 * Sends a buffer and returns the reply, sync or async; recvCount defaults to zero.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection
{
    public interface IDeviceExchangeConnection
    {
        byte[] ExchangeData(byte[] buffer, int recvCount = 0);
        Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount = 0);
    }
}

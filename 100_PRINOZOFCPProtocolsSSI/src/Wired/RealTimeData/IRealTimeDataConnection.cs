/*
 * Disposable connection whose single call reads a block of real-time data as bytes.
 */
using System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData
{
    public interface IRealTimeDataConnection : IDisposable
    {
        byte[] ReadRealTimeData();
    }
}

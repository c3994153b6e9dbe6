using System;
using System.Collections.Generic;
using System.Threading;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData
{
    /// <summary>
    /// Streams the real-time data values a device reports until the enumeration is cancelled.
    /// </summary>
    public interface IRealTimeDataStreamReader : IDisposable
    {
        IAsyncEnumerable<DigitalInstrumentValues> GetRealTimeDataStreamAsync(CancellationToken cancellationToken = default);
    }
}

using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData
{
    /// <summary>
    /// Reads the real-time data buffer of a device; disposing it ends the reading session.
    /// </summary>
    public interface IRealTimeDataReader : IDisposable
    {
        DigitalInstrumentValues ReadRealTimeData();

        IRealTimeSoundClassDataValues ReadSoundClassDataValues();
    }
}

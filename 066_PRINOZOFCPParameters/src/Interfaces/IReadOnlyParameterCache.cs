using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Parameters.Interfaces
{
    /// <summary>
    /// The values a parameter cache holds: as last read from or committed to the device, and as
    /// written but not yet committed.
    /// </summary>
    public interface IReadOnlyParameterCache
    {
        event EventHandler ParameterValuesCommittedToDevice;

        event EventHandler<DigitalInstrumentValues> ParameterValuesWrittenToCache;

        DigitalInstrumentValues GetCachedParameterValues();

        DigitalInstrumentValues GetPendingParameterValues();
    }
}

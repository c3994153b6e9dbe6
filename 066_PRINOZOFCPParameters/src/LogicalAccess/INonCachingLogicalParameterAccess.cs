using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Reads and writes logical parameters straight through to the device.
    /// </summary>
    public interface INonCachingLogicalParameterAccess : IContainsParameterName
    {
        Task<DigitalInstrumentValues> ReadValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers);

        Task WriteValuesAsync(DigitalInstrumentValues parameterValues);

        bool IsReadOnly(ParameterIdentifier parameterName);
    }
}

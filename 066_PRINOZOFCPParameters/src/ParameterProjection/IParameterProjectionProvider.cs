using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Parameters.ParameterProjection
{
    /// <summary>
    /// Reads firmware parameters and gives their values under the names the program uses.
    /// </summary>
    public interface IParameterProjectionProvider
    {
        DigitalInstrumentValues ProjectValues(IEnumerable<ParameterKey> parameters, bool verify = true, bool forceRead = false);

        Task<DigitalInstrumentValues> ProjectValuesAsync(IEnumerable<ParameterKey> parameters, bool verify, bool forceRead);
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Holds a device's parameter values: reads what it lacks from the device, keeps written
    /// values pending until they are committed or rolled back.
    /// </summary>
    public interface IParameterCache : IReadOnlyParameterCache
    {
        Task<DigitalInstrumentValues> GetParameterValuesAsync(ICollection<ParameterIdentifier> parameters, bool forceRead = false);

        void WriteValues(DigitalInstrumentValues parameterValues);

        Task CommitWritesAsync();

        void Rollback();
    }
}

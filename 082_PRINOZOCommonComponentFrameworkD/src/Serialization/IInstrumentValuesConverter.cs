using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Converts instrument values to and from their stored text form.
    /// </summary>
    public interface IInstrumentValuesConverter
    {
        List<ParameterValueEntity> ConvertInstrumentValuesToParameterValueEntities(IDictionary<ParameterIdentifier, object> sourceInstrumentValues);

        void ConvertParameterValueEntitiesToInstrumentValues(IEnumerable<ParameterValueEntity> sourceEntities, IDictionary<ParameterIdentifier, object> targetInstrumentValues);
    }
}

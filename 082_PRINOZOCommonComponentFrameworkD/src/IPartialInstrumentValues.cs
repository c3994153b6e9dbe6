using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Parameters of which only some elements have values, each mapped from element index to value.
    /// </summary>
    public interface IPartialInstrumentValues : IDictionary<ParameterIdentifier, IDictionary<int, object>>, IContainsParameterName
    {
    }
}

using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Serialization.Parameters
{
    /// <summary>
    /// An <see cref="IParameterSerializer{T}"/> for a type known only at run time; each call checks that
    /// the object is of that type.
    /// </summary>
    public interface IDynamicParameterSerializer
    {
        Dictionary<ParameterIdentifier, object> GetParameterValues(object obj);

        void DeserializeParametersInto(Dictionary<ParameterIdentifier, object> parameters, object obj);

        IEnumerable<ParameterIdentifier> ParameterAssociations(object obj);

        IEnumerable<ParameterIdentifier> RequiredParameterAssociations(object obj);

        IEnumerable<ParameterIdentifier> OptionalParameterAssociations(object obj);
    }
}

using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Serialization.Parameters
{
    /// <summary>
    /// Maps the members of <typeparamref name="T"/> that carry parameter associations to device parameter
    /// values and back.
    /// </summary>
    /// <typeparam name="T">The type whose members are associated with parameters.</typeparam>
    public interface IParameterSerializer<T>
    {
        /// <summary>Returns the values of all associated parameters in <paramref name="obj"/>.</summary>
        Dictionary<ParameterIdentifier, object> GetParameterValues(T obj);

        /// <summary>Sets the members of <paramref name="obj"/> whose parameters <paramref name="parameters"/> holds.</summary>
        void DeserializeParametersInto(IDictionary<ParameterIdentifier, object> parameters, T obj);

        /// <summary>Returns the identifiers of all parameters associated with <paramref name="obj"/>.</summary>
        IEnumerable<ParameterIdentifier> ParameterAssociations(T obj);

        /// <summary>Returns the identifiers of the required parameters associated with <paramref name="obj"/>.</summary>
        IEnumerable<ParameterIdentifier> RequiredParameterAssociations(T obj);

        /// <summary>Returns the identifiers of the optional parameters associated with <paramref name="obj"/>.</summary>
        IEnumerable<ParameterIdentifier> OptionalParameterAssociations(T obj);
    }
}

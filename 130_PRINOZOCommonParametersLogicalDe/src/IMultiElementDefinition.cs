using System.Collections;
using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// A parameter of several elements, each with its own definition; the parameter's value is
    /// split into element values and joined from them.
    /// </summary>
    public interface IMultiElementDefinition : IElementDefinition
    {
        IReadOnlyList<IElementDefinition> Definitions { get; }

        object DecodeElementValues(IEnumerable elementValues);

        IEnumerable EncodeMultiElementParameterValue(object parameterValue);
    }
}

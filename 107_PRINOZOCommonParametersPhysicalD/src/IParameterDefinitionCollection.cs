/*
 * Internal contract exposing the parameter definitions an implementing collection holds.
 */
using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    internal interface IParameterDefinitionCollection
    {
        IEnumerable<ParameterDefinition> InternalParameterDefinitions { get; }
    }
}

/*
 * Contract for getting, per firmware configuration version and optional use-case name, a map from
 * parameter identifiers to parameter definitions.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public interface IParameterDefinitionMapProvider
    {
        IDictionary<ParameterIdentifier, ParameterDefinition> GetParameterDefinitionMap(FirmwareConfigurationVersion configurationVersion, string useCaseName = null);
    }
}

/*
 * Answers questions about non-volatile parameters for each firmware configuration, either one at a
 * time or in bulk.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.ParameterProperties
{
    /// <summary>
    /// Tells which parameters a firmware configuration keeps in non-volatile memory and their value types.
    /// </summary>
    public interface INonVolatileParameterPropertyProvider
    {
        Type GetParameterType(string parameterName, FirmwareConfigurationVersion configurationVersion);

        /// <summary>
        /// The bulk form takes parameter names grouped by configuration and returns their types
        /// grouped the same way.
        /// </summary>
        IDictionary<FirmwareConfigurationVersion, IDictionary<string, Type>> GetParameterTypes(
            IDictionary<FirmwareConfigurationVersion, List<string>> parameterNamesByFirmwareConfiguration);

        IEnumerable<string> GetNonVolatileParameters(FirmwareConfigurationVersion firmwareConfigurationVersion);

        bool IsNonVolatileParameter(string parameterName, FirmwareConfigurationVersion firmwareConfigurationVersion);

        /// <summary>
        /// Checks many parameters against many configurations at once and returns a list of
        /// configuration versions for each parameter name.
        /// </summary>
        IDictionary<string, List<FirmwareConfigurationVersion>> GetMissingNonVolatileParameters(
            IEnumerable<string> parameters,
            IEnumerable<FirmwareConfigurationVersion> firmwareConfigurationVersions);
    }
}

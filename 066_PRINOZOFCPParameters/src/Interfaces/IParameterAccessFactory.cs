/*
 * Creates a digital parameter access together with its configuration from a protocol, a parameter
 * map, definitions, a configuration and the firmware version. The quantizer and logger may be left
 * out and then default to null.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.Parameters.Interfaces
{
    public interface IParameterAccessFactory
    {
        IDigitalParameterAccessAndConfiguration Create(
            IProtocol protocol,
            IParameterMap parameterMap,
            IParameterDefinitionStorage definitionStorage,
            IDigitalParameterAccessConfiguration configuration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            IDigitalParameterValuesQuantizer quantizer = null,
            Logger logger = null);
    }
}

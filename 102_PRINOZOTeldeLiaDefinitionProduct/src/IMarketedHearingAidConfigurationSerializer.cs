/*
 * Turns a marketed configuration into DigitalInstrumentValues for a given firmware configuration
 * version, using parameter serializers from the supplied factory. It also reports which
 * serialization version applies, worked out either from a firmware configuration version or from
 * the collection of available parameters.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization.Parameters;
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IMarketedHearingAidConfigurationSerializer
    {
        DigitalInstrumentValues SerializeHearingAidConfiguration(
            ParameterSerializerFactory parameterSerializerFactory,
            IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion);

        int GetHearingAidConfigurationSerializationVersion(FirmwareConfigurationVersion firmwareConfigurationVersion);

        //must have Tier, Style, Program, FittingHardware, HardwareParamterSetVersion
        int GetHearingAidConfigurationSerializationVersion(ICollection<ParameterIdentifier> availableParameters);
    }
}

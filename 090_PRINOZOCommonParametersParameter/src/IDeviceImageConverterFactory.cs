/*
 * Creates a device image converter bound to one firmware configuration version.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    public interface IDeviceImageConverterFactory
    {
        IDeviceImageConverter Create(FirmwareConfigurationVersion configurationVersion);
    }
}

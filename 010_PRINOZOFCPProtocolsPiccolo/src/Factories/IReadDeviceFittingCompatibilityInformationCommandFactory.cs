/*
 * Declares a factory for a parameterless command whose result is a FirmwareConfigurationVersion,
 * used here as the device's fitting compatibility information.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetFittingCompatibilityV1 instead.")]
    public interface IReadDeviceFittingCompatibilityInformationCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<FirmwareConfigurationVersion> CreateCommand();
    }
}

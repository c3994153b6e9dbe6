/*
 * Declares a factory for a parameterless command whose typed result is a VersionInformation object
 * describing the device.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetVersionInfoV1 instead.")]
    public interface IReadDeviceVersionInformationCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<VersionInformation> CreateCommand();
    }
}

/*
 * Declares a factory for a parameterless command that returns the inactive firmware's version. It
 * uses the same FirmwareVersion type as the active-version factory.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetInactiveFirmwareVersionV1 instead.")]
    public interface IReadDeviceInactiveFirmwareVersionCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<FirmwareVersion> CreateCommand();
    }
}

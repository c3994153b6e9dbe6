/*
 * Declares a factory for a parameterless command whose result is a FirmwareVersion read from the
 * device for its running firmware.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DevGetFirmwareVersionV1Command instead.")]
    public interface IReadDeviceFirmwareVersionCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<FirmwareVersion> CreateCommand();
    }
}

/*
 * Declares a factory for a parameterless command whose result is a DeviceExceptionStatus.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    public interface IReadDeviceExceptionStatusCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<DeviceExceptionStatus> CreateCommand();
    }
}

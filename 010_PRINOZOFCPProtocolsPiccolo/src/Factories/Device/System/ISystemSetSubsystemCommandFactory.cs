/*
 * Factory contract for a command taking a DeviceCommandType as the subsystem and a boolean enable,
 * yielding an INullResponse result.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetSubsystemV1 instead.")]
    public interface ISystemSetSubsystemCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(DeviceCommandType subsystem, bool enable);
    }
}

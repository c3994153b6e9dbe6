/*
 * Declares an obsolete async command that enables or disables one subsystem, identified by a
 * DeviceCommandType value and a boolean.
 */
using PRINOZO.FCP.Protocols.Piccolo.Factories;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetSubsystemV1 instead.")]
    public interface ISystemSetSubsystemCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetSubsystemAsync(DeviceCommandType subsystem, bool enable);
    }
}

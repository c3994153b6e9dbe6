/*
 * Declares an obsolete async reboot command that takes both a BootMode and a BootPartition and
 * returns no data.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.RebootV1 instead.")]
    public interface ISystemRebootCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RebootDeviceAsync(BootMode bootMode, BootPartition bootPartition);
    }
}

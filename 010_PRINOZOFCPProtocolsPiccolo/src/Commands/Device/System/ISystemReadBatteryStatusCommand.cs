/*
 * Declares an obsolete async command that reads and returns a SystemBatteryStatus value. The
 * compiler warns at each use and names the replacement.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetBatteryStatusV1 instead.")]
    public interface ISystemReadBatteryStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<SystemBatteryStatus> ReadBatteryStatusAsync();
    }
}

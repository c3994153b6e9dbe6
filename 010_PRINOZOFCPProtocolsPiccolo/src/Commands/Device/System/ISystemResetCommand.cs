/*
 * Declares an obsolete async reset command that takes no arguments and returns no data.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetV1 instead.")]
    public interface ISystemResetCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ResetDeviceAsync();
    }
}

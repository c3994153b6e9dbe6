/*
 * Declares an obsolete async power-off command that takes one boolean, enterShipMode, and returns
 * no data.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.PowerOffV1 instead.")]
    public interface ISystemPowerOffCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task PowerOffAsync(bool enterShipMode);
    }
}

/*
 * Declares an obsolete async command that writes SystemControlFlags. It passes the
 * setCommandFlagsToOne boolean alongside the flags value and returns no data.
 */
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetControlFlagsV1b instead.")]
    public interface ISystemSetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetControlFlagsAsync(bool setCommandFlagsToOne, SystemControlFlags controlFlags);
    }
}

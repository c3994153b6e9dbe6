/*
 * Declares an obsolete async command whose single method yields SystemControlFlags. Like its
 * siblings, it exposes a command code and a capability bit through the interfaces it inherits.
 */
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetControlFlagsV1a instead.")]
    public interface ISystemGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<SystemControlFlags> GetControlFlagsAsync();
    }
}

/*
 * Declares an obsolete async command that writes UserInterfaceGetSetControlFlags, the same type
 * the matching get command returns, plus a setCommandFlagsToOne boolean.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.SetControlFlagsV1a instead.")]
    public interface IUserInterfaceSetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetControlFlagsAsync(bool setCommandFlagsToOne, UserInterfaceGetSetControlFlags controlFlags);
    }
}

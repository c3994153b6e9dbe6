/*
 * Factory contract for a parameterless command whose result is UserInterfaceGetSetControlFlags,
 * the same type the set-control-flags contract takes as input.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlFlagsV1 instead.")]
    public interface IUserInterfaceGetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<UserInterfaceGetSetControlFlags> CreateCommand();
    }
}

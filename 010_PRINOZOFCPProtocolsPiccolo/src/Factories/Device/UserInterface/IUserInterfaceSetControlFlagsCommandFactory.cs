/*
 * Factory contract for a command taking a boolean setCommandFlagsToOne and a
 * UserInterfaceGetSetControlFlags mask, the type the get-control-flags contract returns; yields
 * INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.SetControlFlagsV1a instead.")]
    public interface IUserInterfaceSetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, UserInterfaceGetSetControlFlags controlFlags);
    }
}

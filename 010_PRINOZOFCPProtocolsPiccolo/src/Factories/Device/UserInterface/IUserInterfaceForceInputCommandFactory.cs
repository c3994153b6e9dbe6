/*
 * Factory contract for a command taking an int user-interface object id and a boolean forceActive,
 * yielding an INullResponse result.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ForceInputV1 instead.")]
    public interface IUserInterfaceForceInputCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(int userInterfaceObjectId, bool forceActive);
    }
}

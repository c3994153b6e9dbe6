/*
 * Factory contract for a command taking an indicator id and flags, both plain ints, yielding
 * INullResponse; the V2 contract takes the same arguments but yields an int.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecIndicatorV1 instead.")]
    public interface IUserInterfacePlayIndicatorCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(int indicatorId, int flags);
    }
}

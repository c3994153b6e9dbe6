/*
 * Factory contract with the same indicatorId and flags arguments as the first play-indicator
 * contract, but whose command yields an int result.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecIndicatorV2 instead.")]
    public interface IUserInterfacePlayIndicatorCommandFactoryV2 : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<int> CreateCommand(int indicatorId, int flags);
    }
}

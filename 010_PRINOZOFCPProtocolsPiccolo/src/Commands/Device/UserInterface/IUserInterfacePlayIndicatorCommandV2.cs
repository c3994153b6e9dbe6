/*
 * Declares the obsolete second play-indicator version, which takes the same arguments as the first
 * but returns an int result.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecIndicatorV2 instead.")]
    public interface IUserInterfacePlayIndicatorCommandV2 : IHasCommandCode, IHasCapabilityBit
    {
        Task<int> PlayIndicatorAsync(int indicatorId, int flags);
    }
}

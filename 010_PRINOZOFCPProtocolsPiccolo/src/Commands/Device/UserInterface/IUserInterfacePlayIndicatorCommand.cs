/*
 * Declares the first obsolete play-indicator command, which takes an int indicator ID and int
 * flags and returns nothing.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecIndicatorV1 instead.")]
    public interface IUserInterfacePlayIndicatorCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task PlayIndicatorAsync(int indicatorId, int flags);
    }
}

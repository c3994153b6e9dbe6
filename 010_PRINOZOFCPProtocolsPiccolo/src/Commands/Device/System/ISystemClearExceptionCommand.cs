/*
 * Contract for clearing the device's exception state. It takes no arguments and returns no value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ClearExceptionV1 instead.")]
    public interface ISystemClearExceptionCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ClearExceptionAsync();
    }
}

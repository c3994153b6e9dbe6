/*
 * Contract for making the device wait. The value is in milliseconds, so one second is 1000.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.DelayV1 instead.")]
    public interface ISystemDelayCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task DelayAsync(int millisecondsToDelay);
    }
}

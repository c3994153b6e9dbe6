/*
 * Contract for restarting the IMU auto-sleep timeout. It has no arguments and no result, so
 * callers just await completion.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.RefreshAutoSleepTimeoutV1 instead.")]
    public interface IImuRefreshAutoSleepTimeoutCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RefreshAutoSleepTimeoutAsync();
    }
}

/*
 * Contract for running the IMU no-operation command. It takes no arguments and yields no value, so
 * callers only await its completion.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.NoOpV1 instead.")]
    public interface IImuNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunImuNoOperationCommandAsync();
    }
}

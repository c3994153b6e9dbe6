/*
 * Contract for reading the IMU status as ImuStatusFlags. That type comes from the implementations
 * namespace, so this contract needs that using directive alongside the programmers import.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetStatusV1 instead.")]
    public interface IImuReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ImuStatusFlags> ReadImuStatusAsync();
    }
}

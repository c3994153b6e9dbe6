/*
 * Contract for reading IMU test mode data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.ReadTestModeDataV1 instead.")]
    public interface IImuReadTestModeDataCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Both counts go out with the request, and the reply comes back as one ImuTestModeData
        /// object.
        /// </summary>
        Task<ImuTestModeData> ReadImuTestDataAsync(int accelerometerCount, int gyroscopeCount);
    }
}

/*
 * Contract for changing IMU control flags.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.SetControlFlagsV1a instead.")]
    public interface IImuSetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// setControlFlagsToOne chooses whether the bits given in controlFlags are set to one or
        /// cleared to zero.
        /// </summary>
        Task SetControlFlagsAsync(bool setControlFlagsToOne, ImuControlFlags controlFlags);
    }
}

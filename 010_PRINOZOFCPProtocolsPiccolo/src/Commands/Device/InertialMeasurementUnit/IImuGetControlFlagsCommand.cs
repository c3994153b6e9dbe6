/*
 * Contract for reading the inertial measurement unit's current control flags as a single
 * ImuControlFlags value, with no arguments needed.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetControlFlagsV1 instead.")]
    public interface IImuGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ImuControlFlags> GetControlFlagsAsync();
    }
}

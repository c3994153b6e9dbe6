using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit
{
    /// <summary>
    /// Creates the command that reads which inertial measurement unit commands the device supports.
    /// </summary>
    public interface IImuReadCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

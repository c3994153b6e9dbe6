using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Creates the command that reads which firmware upgrade commands the device supports.
    /// </summary>
    public interface IReadDeviceFirmwareUpgradeCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

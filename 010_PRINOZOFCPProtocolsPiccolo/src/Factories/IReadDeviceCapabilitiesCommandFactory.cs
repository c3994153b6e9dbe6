using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Creates the command that reads which device commands the device supports.
    /// </summary>
    public interface IReadDeviceCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

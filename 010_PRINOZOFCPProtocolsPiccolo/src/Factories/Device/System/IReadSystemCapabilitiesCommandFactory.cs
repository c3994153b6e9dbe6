using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    /// <summary>
    /// Creates the command that reads which system commands the device supports.
    /// </summary>
    public interface IReadSystemCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    /// <summary>
    /// Creates the command that reads which user interface commands the device supports.
    /// </summary>
    public interface IReadUserInterfaceCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

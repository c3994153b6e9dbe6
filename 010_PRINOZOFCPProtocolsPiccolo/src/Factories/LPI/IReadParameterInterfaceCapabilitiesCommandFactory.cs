using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Creates the command that reads which parameter interface commands the device supports.
    /// </summary>
    public interface IReadParameterInterfaceCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

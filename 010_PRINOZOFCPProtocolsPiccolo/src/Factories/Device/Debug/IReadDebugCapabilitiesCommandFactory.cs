using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    /// <summary>
    /// Creates the command that reads which debug commands the device supports.
    /// </summary>
    public interface IReadDebugCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

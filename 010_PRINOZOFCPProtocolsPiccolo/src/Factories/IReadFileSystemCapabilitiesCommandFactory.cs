using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Creates the command that reads which file system commands the device supports.
    /// </summary>
    public interface IReadFileSystemCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

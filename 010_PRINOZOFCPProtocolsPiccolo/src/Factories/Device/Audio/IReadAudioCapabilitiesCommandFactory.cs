using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    /// <summary>
    /// Creates the command that reads which audio commands the device supports.
    /// </summary>
    public interface IReadAudioCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    /// <summary>
    /// Creates the command that reads which radio commands the device supports.
    /// </summary>
    public interface IReadRadioFrequencyCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

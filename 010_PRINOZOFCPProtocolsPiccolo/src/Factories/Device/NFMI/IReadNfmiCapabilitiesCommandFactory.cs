using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    /// <summary>
    /// Creates the command that reads which NFMI commands the device supports.
    /// </summary>
    public interface IReadNfmiCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

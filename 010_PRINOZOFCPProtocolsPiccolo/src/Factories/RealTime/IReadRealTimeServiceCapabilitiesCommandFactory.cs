using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.RealTime
{
    /// <summary>
    /// Creates the command that reads which real-time service commands the device supports.
    /// </summary>
    public interface IReadRealTimeServiceCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Creates the command that reads which receiver commands the device supports.
    /// </summary>
    public interface IReceiverReadCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

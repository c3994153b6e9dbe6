using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService
{
    /// <summary>
    /// Creates the command that reads which event notification commands the device supports.
    /// </summary>
    public interface IReadEventNotificationServiceCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

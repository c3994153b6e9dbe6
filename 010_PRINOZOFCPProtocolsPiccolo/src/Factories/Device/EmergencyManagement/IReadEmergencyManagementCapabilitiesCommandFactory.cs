using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement
{
    /// <summary>
    /// Creates the command that reads which emergency management commands the device supports.
    /// </summary>
    public interface IReadEmergencyManagementCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}

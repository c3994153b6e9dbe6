/*
 * Exposes the six emergency-management commands as properties. PostEventV1 sends an event code,
 * and the others query capabilities, flags or status, set the flags, or do nothing.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementSubsystem
    {
        IEmGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        IEmGetControlFlagsV1Command GetControlFlagsV1 { get; }

        IEmGetStatusV1Command GetStatusV1 { get; }

        IEmNoOpV1Command NoOpV1 { get; }

        IEmPostEventV1Command PostEventV1 { get; }

        IEmSetControlFlagsV1Command SetControlFlagsV1 { get; }

    }
}

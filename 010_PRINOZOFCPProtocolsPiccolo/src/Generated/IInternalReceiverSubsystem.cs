/*
 * Groups the start and stop sensor-mode commands as read-only properties of one internal
 * interface.
 */
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalReceiverSubsystem
    {
        IInternalRicStartSensorModeRequestV1Command InternalStartSensorModeRequestV1 { get; }
        IInternalRicStopSensorModeRequestV1Command InternalStopSensorModeRequestV1 { get; }
    }
}

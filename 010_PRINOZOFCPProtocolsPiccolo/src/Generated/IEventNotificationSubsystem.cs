/*
 * Groups the event-notification commands, one property per command and version, so callers reach
 * each command through this subsystem.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEventNotificationSubsystem
    {
        IEnsGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        IEnsGetEventCapabilitiesV1Command GetEventCapabilitiesV1 { get; }

        IEnsGetStatusV1Command GetStatusV1 { get; }

        IEnsGetSubscriptionsV1Command GetSubscriptionsV1 { get; }

        IEnsNoOpV1Command NoOpV1 { get; }

        IEnsSetWakeupPeriodV1Command SetWakeupPeriodV1 { get; }

        IEnsSubscribeV1Command SubscribeV1 { get; }
    }
}

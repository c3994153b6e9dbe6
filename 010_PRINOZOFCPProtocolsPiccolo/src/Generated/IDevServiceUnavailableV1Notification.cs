/*
 * Service-unavailable notification with a service id, a reason and a client-id validity flag;
 * same-connection, access point and device id are nullable and so may be absent.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevServiceUnavailableV1Notification
    {
        ServiceIds ServiceId { get; }
		
        ServiceUnavailableReasons Reason { get; }
		
        bool ClientIdValid { get; }
		
        bool? SameConnection { get; }
		
        AccessPoints? AccessPoint { get; }
		
        ConnectedDeviceIds? DeviceId { get; }

    }
}

/*
 * Reports that a service is unavailable: the service id, a reason, two flags, the access point and
 * the connected device id, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalDevServiceUnavailableV1Notification
    {
        ServiceIds ServiceId { get; }

        ServiceUnavailableReasons Reason { get; }

        bool ClientIdValid { get; }
        
        bool SameConnection { get; }

        AccessPoints AccessPoint { get; }

        ConnectedDeviceIds DeviceId { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

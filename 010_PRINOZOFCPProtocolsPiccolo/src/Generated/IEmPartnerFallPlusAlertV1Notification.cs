/*
 * Partner fall-plus alert notification with no axis values, only the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmPartnerFallPlusAlertV1Notification
    {
        IReadOnlyList<byte> GetBytes();
    }
}

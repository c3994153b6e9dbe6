/*
 * Partner manual-alert notification with no decoded fields, only the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmPartnerManualAlertV1Notification
    {
        IReadOnlyList<byte> GetBytes();
    }
}

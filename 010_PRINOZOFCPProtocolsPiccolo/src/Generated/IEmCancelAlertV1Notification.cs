/*
 * Cancel-alert notification with no decoded fields, only the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmCancelAlertV1Notification
    {
        IReadOnlyList<byte> GetBytes();
    }
}

/*
 * Manual-alert notification with no decoded fields, only the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmManualAlertV1Notification
    {
        IReadOnlyList<byte> GetBytes();
    }
}

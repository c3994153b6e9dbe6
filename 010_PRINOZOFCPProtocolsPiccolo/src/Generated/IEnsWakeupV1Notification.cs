/*
 * A wakeup notification with no parsed fields, only its raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsWakeupV1Notification
    {
        IReadOnlyList<byte> GetBytes();
    }
}

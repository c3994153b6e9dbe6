/*
 * Has no decoded fields; the notification's raw bytes are all that it exposes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevConnectionInactiveV1Notification
    {
        IReadOnlyList<byte> GetBytes();
    }
}

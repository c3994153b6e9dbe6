/*
 * Services-reset notification with no decoded fields, only its raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevServicesResetV1Notification
    {
        IReadOnlyList<byte> GetBytes();
    }
}

/*
 * Emergency-management status-changed notification with a single Ready flag, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmStatusChangedV1Notification
    {
        bool Ready { get; }
        IReadOnlyList<byte> GetBytes();
    }
}

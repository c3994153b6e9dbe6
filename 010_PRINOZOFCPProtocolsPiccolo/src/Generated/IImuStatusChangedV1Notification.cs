/*
 * Carries the same Ready and StreamReady flags as the get-status response.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStatusChangedV1Notification
    {
        bool Ready { get; }

        bool StreamReady { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

/*
 * Carries the same three control flags as the get-control-flags response, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuControlsChangedV1Notification
    {
        bool InhibitAutoSleep { get; }

        bool DisableAutoSleep { get; }

        bool ForceDoubleTapEnable { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

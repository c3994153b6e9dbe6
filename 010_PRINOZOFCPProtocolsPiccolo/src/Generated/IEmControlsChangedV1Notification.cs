/*
 * Emergency-management controls-changed notification carrying inhibit and force bytes, plus raw
 * bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmControlsChangedV1Notification
    {
        byte Inhibit { get; }

        byte Force { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

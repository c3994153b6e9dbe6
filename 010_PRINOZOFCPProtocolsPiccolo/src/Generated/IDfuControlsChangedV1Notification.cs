/*
 * Controls-changed notification carrying inhibit and force bytes, shaped like the
 * get-control-flags response.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuControlsChangedV1Notification
    {
        byte Inhibit { get; }

        byte Force { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

/*
 * Fall-alert notification carrying X, Y and Z axis values as doubles, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmFallAlertV1Notification
    {
        double XAxis { get; }

        double YAxis { get; }

        double ZAxis { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

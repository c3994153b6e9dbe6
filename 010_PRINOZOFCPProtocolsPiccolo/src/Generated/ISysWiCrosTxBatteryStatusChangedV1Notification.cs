/*
 * Exposes a battery status notification as a Level byte and a Valid flag, with GetBytes giving a
 * read-only byte list.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWiCrosTxBatteryStatusChangedV1Notification
    {
        byte Level { get; }
        bool Valid { get; }
        IReadOnlyList<byte> GetBytes();
    }
}

/*
 * Exposes a UI controls notification as three flags, for inhibiting the UI, forcing a volume reset
 * and forcing a user control demo, plus a read-only byte list.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiControlsChangedV1Notification
    {
        bool InhibitUi { get; }
        bool ForceVolumeReset { get; }
        bool ForceUserControlDemo { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

/*
 * Matches the V1 UI controls notification and adds InhibitAdaptiveTuningAuto, so V1a exposes four
 * flags. GetBytes still returns a read-only byte list.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiControlsChangedV1aNotification
    {
        bool InhibitUi { get; }
        bool InhibitAdaptiveTuningAuto { get; }
        bool ForceVolumeReset { get; }
        bool ForceUserControlDemo { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

/*
 * Exposes a treble equalizer notification with the same raw Flags and Level bytes as the bass one,
 * plus a read-only byte list.
 */
using System.Collections.Generic;
using System;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiEqualizerTrebleControlStateChangedV1Notification
    {
        byte Flags { get; }
        byte Level { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

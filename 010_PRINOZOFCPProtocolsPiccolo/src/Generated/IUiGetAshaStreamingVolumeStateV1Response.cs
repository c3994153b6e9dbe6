/*
 * Exposes the ASHA streaming volume state reply with the same four members as its change
 * notification: Muted, Index, Level and DefaultValue, plus GetBytes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using System.ComponentModel;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiGetAshaStreamingVolumeStateV1Response
    {
        bool Muted { get; }
        byte Index { get; }
        byte Level { get; }
        byte DefaultValue { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

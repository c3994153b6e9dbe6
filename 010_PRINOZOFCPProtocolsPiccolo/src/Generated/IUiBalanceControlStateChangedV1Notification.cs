/*
 * Exposes a balance notification with the same volume-style members: a Muted flag, Index, Level
 * and DefaultValue bytes, and a read-only byte list from GetBytes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using System.ComponentModel;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiBalanceControlStateChangedV1Notification
    {
        bool Muted { get; }
        byte Index { get; }
        byte Level { get; }
        byte DefaultValue { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

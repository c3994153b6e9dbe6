/*
 * Exposes an adaptive tuning notification as the AtActive and AtValid flags, an intent and an
 * environment category from the first-version enums, and a read-only byte list.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiAdaptiveTuningControlStateChangedV1Notification
    {
        bool AtActive { get; }
        bool AtValid { get; }
        AdaptiveTuningIntents Intent { get; }
        AdaptiveTuningAcousticEnvironmentCategories Environment { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

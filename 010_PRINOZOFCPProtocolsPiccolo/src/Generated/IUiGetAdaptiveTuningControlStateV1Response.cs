/*
 * Exposes the V1 adaptive tuning state reply with the same members as the V1 change notification:
 * AtActive, AtValid, the first-version intent and environment enums, and GetBytes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiGetAdaptiveTuningControlStateV1Response
    {
        bool AtActive { get; }
        bool AtValid { get; }
        AdaptiveTuningIntents Intent { get; }
        AdaptiveTuningAcousticEnvironmentCategories Environment { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

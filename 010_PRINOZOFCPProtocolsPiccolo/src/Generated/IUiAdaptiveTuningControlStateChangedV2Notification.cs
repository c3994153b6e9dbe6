/*
 * Matches the V1 adaptive tuning notification member for member, except that Intent and
 * Environment use the V2 enum types, so values from the two versions are distinct types.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiAdaptiveTuningControlStateChangedV2Notification
    {
        bool AtActive { get; }
        bool AtValid { get; }
        AdaptiveTuningIntentsV2 Intent { get; }
        AdaptiveTuningAcousticEnvironmentCategoriesV2 Environment { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

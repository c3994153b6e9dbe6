/*
 * Exposes the V2 adaptive tuning state reply, which matches the V1 reply except that Intent and
 * Environment use the V2 enum types.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiGetAdaptiveTuningControlStateV2Response
    {
        bool AtActive { get; }
        bool AtValid { get; }
        AdaptiveTuningIntentsV2 Intent { get; }
        AdaptiveTuningAcousticEnvironmentCategoriesV2 Environment { get; }

        IReadOnlyList<byte> GetBytes();
    }
}

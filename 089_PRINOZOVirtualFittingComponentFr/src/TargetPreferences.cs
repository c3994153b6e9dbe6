/*
 * Holds two integer settings, with a default of 3 and 25 built fresh on each read. The constructor
 * runs both values through the ThrowIf extensions: the correction against negatives, and the
 * percentage against the limits 0 and 100.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class TargetPreferences : ITargetPreferences
    {
        public static ITargetPreferences DefaultTargetPreferences => new TargetPreferences(binauralCorrection: 3, airBoneGapCorrectionPercentage: 25);
        public int BinauralCorrection { get; }
        public int AirBoneGapCorrectionPercentage { get; }

        public TargetPreferences(
            int binauralCorrection,
            int airBoneGapCorrectionPercentage)
        {
            BinauralCorrection = binauralCorrection.ThrowIfNegative(nameof(binauralCorrection));
            // The checks are chained and each passes the value on, so the property is assigned
            // only after both checks return.
            AirBoneGapCorrectionPercentage = airBoneGapCorrectionPercentage.ThrowIfLessThan(nameof(airBoneGapCorrectionPercentage), 0).ThrowIfGreaterThan(nameof(airBoneGapCorrectionPercentage), 100);
        }
    }
}

/*
 * Describes one left/right mismatch: the adjustment, a string key for each side's value, an
 * optional preset index, a pairing category and an adjustment key, plus a lookup of the value key
 * by side.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class Conflict
    {
        public AdjustmentName AdjustmentName { get; set; }

        public string LeftValueStringKey { get; set; }

        public string RightValueStringKey { get; set; }

        public int? PresetIndex { get; set; }
        public PairingConflictCategory PairingConflictCategory { get; set; }

        public string AdjustmentKey { get; set; }

        public string GetValueBySide(Side side)
        {
            // Any side other than Left gets the right key.
            return side == Side.Left ? LeftValueStringKey : RightValueStringKey;
        }
    }
}

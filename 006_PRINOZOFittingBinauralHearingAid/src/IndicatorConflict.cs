/*
 * A conflict that also records which indicator event it concerns.
 */
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class IndicatorConflict : Conflict
    {
        public IndicatorEvent IndicatorKey;
    }
}

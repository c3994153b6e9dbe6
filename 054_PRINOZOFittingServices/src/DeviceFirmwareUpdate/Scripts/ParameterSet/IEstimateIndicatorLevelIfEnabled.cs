/*
 * Declares one call that sets indicator levels for an indicator event, taking a second event to
 * copy from that defaults to null.
 */
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public interface IEstimateIndicatorLevelIfEnabled
    {
        void SetIndicatorLevelsIfEnabled(IndicatorEvent indicatorTypeToSetLevelsFor, IndicatorEvent indicatorTypeToCopyLevelsFrom = null);
    }
}

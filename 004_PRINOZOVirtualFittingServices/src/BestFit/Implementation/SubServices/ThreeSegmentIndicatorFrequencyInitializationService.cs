/*
 * Sets the indicator style to the first ordered position in the Cadenza category, writing it only
 * when it differs from the current one; First throws if there is no such position, and the
 * indicator event is not read.
 */
using PRINOZO.VirtualFitting.Features.Indicators;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class ThreeSegmentIndicatorFrequencyInitializationService : IIndicatorFrequencyInitializationService
    {
        public void InitializeFrequency(IndicatorEvent indicatorEvent, IIndicator indicator)
        {
            var indicatorStyleToSet = indicator.IndicatorStyle.PositionMap.OrderedPositions.First(x => x.Category == IndicatorStyleCategory.Cadenza);
            if (indicator.IndicatorStyle.Position != indicatorStyleToSet)
            {
                indicator.IndicatorStyle.Position = indicatorStyleToSet;
            }
        }
    }
}

/*
 * Derives the step size from the gap between the first two ordered gain positions, e.g. 0, 2, 4
 * gives 2, so the map needs at least two positions.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class TruLinkOnlyStepsCalculator : CommonStepsCalculator
    {
        public TruLinkOnlyStepsCalculator(IAdjustment<int> gainAdjustment)
            : base(gainAdjustment, null)
        {

        }

        public override int CurrentStepSize => GainAdjustment.PositionMap.OrderedPositions[1] - GainAdjustment.PositionMap.OrderedPositions[0];
    }
}

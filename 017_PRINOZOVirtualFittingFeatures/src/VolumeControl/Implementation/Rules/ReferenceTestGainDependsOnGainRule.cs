/*
 * Makes the reference test gain follow the gain. After a gain change, it moves the reference test
 * gain to the enabled position closest to the new gain position, with the rounding that
 * SetClosestEnabledPositionWithRounding applies.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class ReferenceTestGainDependsOnGainRule : IAdjustmentPositionDependencyRule<int, int>
    {
        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // Changes raised while deserializing are ignored, so loading leaves the reference test
            // gain as it is.
            if (positionChangeInfo.IsDeserializing)
            {
                return;
            }

            IAdjustment<int> referenceTestGainAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            IReadOnlyAdjustment<int> gainAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));

            referenceTestGainAdjustment.SetClosestEnabledPositionWithRounding(gainAdjustment.Position);
        }
    }
}

/*
 * Picks the Step Size position from the Digital Volume Control range: the last step size in map
 * order that fits into the range at least RequiredNumberOfSteps times.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class InitialStepSizeDependsOnDigitalVolumeControlRangeRule : IAdjustmentPositionDependencyRule<int,int>
    {
        #region Constants And Statics

        private const int RequiredNumberOfSteps = 4;

        #endregion

        #region Public Methods

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IReadOnlyAdjustment<int> newDigitalVolumeControlRange = changingAdjustment;
            IAdjustment<int> toStepSize = affectedAdjustment;

            int currentRange = newDigitalVolumeControlRange.Position;

            // Keeps the last matching position. For example, range 20 with sizes ordered 1, 2, 5,
            // 10 gives 5, since 5 * 4 = 20. If no size fits, Last throws
            // InvalidOperationException.
            int positionToSetOn = toStepSize.PositionMap.OrderedPositions.Last(stepSize => currentRange >= stepSize * RequiredNumberOfSteps);
            bool previousEnabled = toStepSize.Enabled;
            // Enabled is forced on for the write and restored in finally, even if setting the
            // position throws.
            toStepSize.Enabled = true;
            try
            {
                toStepSize.Position = positionToSetOn;
            }
            finally
            {
                toStepSize.Enabled = previousEnabled;
            }
        }

        #endregion
    }
}

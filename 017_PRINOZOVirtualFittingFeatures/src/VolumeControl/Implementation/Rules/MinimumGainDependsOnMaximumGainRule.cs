/*
 * Keeps the minimum gain a fixed 20 below the maximum gain. When the maximum gain adjustment
 * moves, the parameter value mapped to its new position is read and the minimum gain position is
 * set from it.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class MinimumGainDependsOnMaximumGainRule : IAdjustmentPositionDependencyRule<int, int>
    {
        #region Singleton
        private static MinimumGainDependsOnMaximumGainRule _common;
        /// <summary>
        /// One shared instance serves every caller; the class keeps no per-instance state.
        /// </summary>
        public static MinimumGainDependsOnMaximumGainRule Common => ThreadSafe.LazyInit(ref _common);
        #endregion

        #region Constants
        private const int FixedVolumeDecibelRange = 20;
        #endregion

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            var maximumGainAdjustment = changingAdjustment;
            var minimumGainAdjustment = affectedAdjustment;

            // Takes the first parameter value mapped to the current maximum gain position; an
            // empty list makes FirstOrDefault return the element type's default.
            var maximumGain = maximumGainAdjustment.PositionMap[maximumGainAdjustment.Position].ParameterValues.FirstOrDefault();

            // Example: a mapped maximum of 45 gives a minimum gain position of 25.
            minimumGainAdjustment.Position = (int)maximumGain - FixedVolumeDecibelRange;
        }
    }
}

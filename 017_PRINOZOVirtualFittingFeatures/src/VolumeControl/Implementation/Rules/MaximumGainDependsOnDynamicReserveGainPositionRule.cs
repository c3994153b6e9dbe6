/*
 * Keeps Maximum Gain equal to the last position in the Gain map plus the changing adjustment's
 * position. Only the injected Gain's position map is read, so Gain's current position has no
 * effect.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    /// <summary>
    /// When applied, sets the Maximum Gain to the Gain Maximum Position plus the Dynamic Reserve Gain position.
    /// </summary>
    public class MaximumGainDependsOnDynamicReserveGainPositionRule : IAdjustmentPositionDependencyRule<int,int>
    {
        #region Public Methods

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IAdjustment<int> toMaximumGain = affectedAdjustment;

            int newRange = changingAdjustment.Position;
            int maximumGain = _gainAdjustment.PositionMap.OrderedPositions.Last();
            // Example: a Gain map ending at 50 and a changing position of 6 set Maximum Gain to
            // 56. No clamping to the target's map is done here.
            toMaximumGain.Position = maximumGain + newRange;
        }

        #endregion

        #region Constructors

        public MaximumGainDependsOnDynamicReserveGainPositionRule(IReadOnlyAdjustment<int> gainAdjustment)
        {
            gainAdjustment.ThrowIfNull(nameof(gainAdjustment));
            _gainAdjustment = gainAdjustment;
        }

        #endregion

        #region Private Members

        private IReadOnlyAdjustment<int> _gainAdjustment;

        #endregion
    }
}

using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    /// <summary>
    /// When applied, sets the Dynamic Reserve Gain to be the difference between Gain, Maximum Gain, and Dynamic Reserve Gain.
    /// </summary>
    public class InitialDynamicReserveGainDependsOnMaximumGainPositionRule : IAdjustmentPositionDependencyRule<int,int>
    {
        #region Public Methods

        /// <summary>
        /// When applied, sets the Dynamic Reserve Gain to be the difference between Gain, Maximum Gain, and Dynamic Reserve Gain.
        /// </summary>
        /// <param name="changingAdjustment">The adjustment that is changing - This is the Maximum Gain Adjustment.</param>
        /// <param name="positionChangeInfo">Information related to the change.</param>
        /// <param name="affectedAdjustment">The Adjustment be affected</param>
        /// <exception cref="System.InvalidOperationException">CurrentMaximumGain should be greater than or equal to the largest Gain position.</exception>
        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IReadOnlyAdjustment<int> fromMaximumGainBehavior = changingAdjustment;
            IAdjustment<int> toDynamicReserveGainBehavior = affectedAdjustment;

            // The top of the Gain map, not Gain's current position, is the reference.
            int maximumGain = _gainAdjustment.PositionMap.OrderedPositions.Last();
            int currentMaximumGain = fromMaximumGainBehavior.Position;
            // A negative reserve gain is not allowed, so this throws instead of writing one.
            if (currentMaximumGain < maximumGain)
            {
                throw new InvalidOperationException("CurrentMaximumGain should be greater than or equal to the largest Gain position.");
            }

            // Example: current maximum 50, gain map top 40 gives reserve 10.
            int reserveGain = currentMaximumGain - maximumGain;
            toDynamicReserveGainBehavior.Position = reserveGain;
        }

        #endregion

        #region Constructors

        public InitialDynamicReserveGainDependsOnMaximumGainPositionRule(IReadOnlyAdjustment<int> gainAdjustment)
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

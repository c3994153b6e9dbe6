/*
 * Recomputes Maximum Gain whenever Gain moves, using the shared GetNewMaximumGain window centred
 * on the changing Gain adjustment. The range is not held as state. It is fetched through a
 * delegate on each Apply, so it reflects the range at that moment.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class MaximumGainDependsOnGainPositionRule : MaximumGainCalculatingRule, IAdjustmentPositionDependencyRule<int,int>
    {
        #region Public Methods

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IReadOnlyAdjustment<int> fromGainBehavior = changingAdjustment;
            IAdjustment<int> toMaximumGain = affectedAdjustment;

            int currentRange = _getCurrentRange();

            // Here the changing adjustment itself is the Gain passed to the calculation, whereas
            // the range-driven rule uses an injected Gain.
            int newMaxGain = GetNewMaximumGain(currentRange, toMaximumGain, fromGainBehavior);

            toMaximumGain.Position = newMaxGain;
        }

        #endregion

        #region Constructors

        public MaximumGainDependsOnGainPositionRule(
            Func<int> getCurrentRange,
            bool requiresEqualNumberOfStepsUpAndDown
            ) : base(requiresEqualNumberOfStepsUpAndDown)
        {
            // A null delegate fails at construction rather than at the first Apply.
            getCurrentRange.ThrowIfNull(nameof(getCurrentRange));

            _getCurrentRange = getCurrentRange;
        }

        #endregion

        #region Private Members

        private readonly Func<int> _getCurrentRange;

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class EnableIfAnyAdjustmentMatchesPredicateRule<TChangingPosition, TAffectedPosition> : IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>
    {
        private readonly IReadOnlyCollection<IReadOnlyAdjustment<TChangingPosition>> _changingAdjustments;
        private readonly Predicate<IReadOnlyAdjustment<TChangingPosition>> _predicate;

        public EnableIfAnyAdjustmentMatchesPredicateRule(IReadOnlyCollection<IReadOnlyAdjustment<TChangingPosition>> changingAdjustments, Predicate<IReadOnlyAdjustment<TChangingPosition>> predicate)
        {
            changingAdjustments.ThrowIfNullOrEmpty(nameof(changingAdjustments));
            predicate.ThrowIfNull(nameof(predicate));
            _changingAdjustments = changingAdjustments;
            _predicate = predicate;
        }

        public void Apply(IReadOnlyAdjustment<TChangingPosition> changingAdjustment, PositionChangedEventArgs<TChangingPosition> positionChangeInfo, IAdjustment<TAffectedPosition> affectedAdjustment)
        {
            affectedAdjustment.Enabled = _changingAdjustments.Any(adjustment => _predicate(adjustment));
        }
    }
}

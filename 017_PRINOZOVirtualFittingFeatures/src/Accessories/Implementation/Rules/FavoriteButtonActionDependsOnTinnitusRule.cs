/*
 * Keeps the TinnitusOnOff choice of the favorite button action available only while some tinnitus
 * stimulus mode adjustment, on this side or the other, is not Off. This side's adjustments come
 * through the constructor. The other side's list is supplied later through
 * AddOtherSideTinnitusAdjustments and stays empty until then. Apply ignores the changing
 * adjustment itself and rescans both lists on every call.
 */
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
    public class FavoriteButtonActionDependsOnTinnitusRule : IAdjustmentPositionDependencyRule<TinnitusStimulusMode, FavoriteButtonAction>
    {
        private readonly FavoriteButtonAction _defaultAction;
        private readonly IReadOnlyList<IAdjustment<TinnitusStimulusMode>> _thisSideTinnitusStimulusModeAdjustments;
        /// <summary>
        /// Not readonly because it is replaced after construction; a null argument becomes an empty
        /// array.
        /// </summary>
        private IReadOnlyList<IAdjustment<TinnitusStimulusMode>> _otherSideTinnitusStimulusModeAdjustments;

        public FavoriteButtonActionDependsOnTinnitusRule(IEnumerable<IAdjustment<TinnitusStimulusMode>> thisSideTinnitusEnabledAdjustments, FavoriteButtonAction defaultAction)
        {
            defaultAction.ThrowIfNull(nameof(defaultAction));

            _defaultAction = defaultAction;
            _thisSideTinnitusStimulusModeAdjustments = thisSideTinnitusEnabledAdjustments?.AsReadOnlyList() ?? new IAdjustment<TinnitusStimulusMode>[0];
            _otherSideTinnitusStimulusModeAdjustments = new IAdjustment<TinnitusStimulusMode>[0];
        }

        /// <summary>
        /// Replaces any earlier other-side list rather than appending to it.
        /// </summary>
        public void AddOtherSideTinnitusAdjustments(IEnumerable<IAdjustment<TinnitusStimulusMode>> otherSideTinnitusEnabledAdjustments)
        {
            _otherSideTinnitusStimulusModeAdjustments = otherSideTinnitusEnabledAdjustments?.AsReadOnlyList() ?? new IAdjustment<TinnitusStimulusMode>[0];
        }

        public void Apply(IReadOnlyAdjustment<TinnitusStimulusMode> changingAdjustment, PositionChangedEventArgs<TinnitusStimulusMode> positionChangeInfo, IAdjustment<FavoriteButtonAction> affectedAdjustment)
        {
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));

            var favoriteButtonAction = affectedAdjustment;
            // Favorite button actions without a TinnitusOnOff position are left untouched.
            if (!favoriteButtonAction.PositionMap.ContainsPosition(FavoriteButtonAction.TinnitusOnOff))
                return;

            var hasEnabledTinnitusForThisSide = _thisSideTinnitusStimulusModeAdjustments.Any(x => x.Position != TinnitusStimulusMode.Off);
            // Example: if every mode on this side is Off and one on the other side is not Off, the
            // result is true. If both lists are empty, the result is false.
            var hasAnyEnabledTinnitus = hasEnabledTinnitusForThisSide || (_otherSideTinnitusStimulusModeAdjustments?.Any(x => x.Position != TinnitusStimulusMode.Off) ?? false);

            // This first fallback runs before the position is disabled and does not check whether
            // the button itself is enabled.
            if (!hasAnyEnabledTinnitus && favoriteButtonAction.Position == FavoriteButtonAction.TinnitusOnOff)
                favoriteButtonAction.Position = _defaultAction;

            favoriteButtonAction.PositionMap[FavoriteButtonAction.TinnitusOnOff].Enabled = hasAnyEnabledTinnitus;

            // Repeats the same fallback after the position is disabled, this time also requiring
            // the button to be enabled.
            if (!hasAnyEnabledTinnitus && favoriteButtonAction.Position == FavoriteButtonAction.TinnitusOnOff && favoriteButtonAction.Enabled)
                favoriteButtonAction.Position = _defaultAction;
        }
    }
}

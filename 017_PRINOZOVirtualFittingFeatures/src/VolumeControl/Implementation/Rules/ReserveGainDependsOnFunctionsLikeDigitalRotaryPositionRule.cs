/*
 * Sets this side's reserve gain from the boolean adjustment that says whether the aid should
 * behave like a digital rotary. When the flag is true, the other side's reserve gain is copied;
 * when it is false, the configured default reserve is used. Either way, the value is capped by the
 * current maximum reserve gain that does not affect the response curve. When that maximum is
 * unavailable (null), the reserve gain position is left unchanged.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class ReserveGainDependsOnFunctionsLikeDigitalRotaryPositionRule: IAdjustmentPositionDependencyRule<bool, int>
    {
        /// <summary>
        /// Returns null when no cap is known; it is read once at the start of each application.
        /// </summary>
        protected readonly Func<int?> _getMaxReserveGainThatWillNotAffectResponseCurve;

        #region Constants
        /// <summary>
        /// Defaults to 8 when the constructor is given no value.
        /// </summary>
        private readonly int _defaultReserve;
        #endregion

        #region Readonly
        private readonly IReadOnlyAdjustment<int> _otherSideReserveGain;
        #endregion

        public ReserveGainDependsOnFunctionsLikeDigitalRotaryPositionRule(IReadOnlyAdjustment<int> otherSideReserveGain,
            Func<int?> getMaxReserveGainThatWillNotAffectResponseCurve,
            int defaultReserve = 8)
        {
            _otherSideReserveGain = otherSideReserveGain.ThrowIfNull(nameof(otherSideReserveGain));
            _getMaxReserveGainThatWillNotAffectResponseCurve =
                getMaxReserveGainThatWillNotAffectResponseCurve.ThrowIfNull(nameof(getMaxReserveGainThatWillNotAffectResponseCurve));
            _defaultReserve = defaultReserve;
        }

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var shouldAidFunctionLikeDigitalRotary = changingAdjustment.Position;
            var reserveGainAdjustment = affectedAdjustment;
            
            ApplyShouldFunctionLikeDigitalRotary(shouldAidFunctionLikeDigitalRotary, reserveGainAdjustment);
        }

        /// <summary>
        /// Can be called directly with the flag; Apply calls it after taking the flag from the
        /// changing adjustment's position.
        /// </summary>
        public void ApplyShouldFunctionLikeDigitalRotary(bool shouldAidFunctionLikeDigitalRotary, IAdjustment<int> reserveGainAdjustment)
        {
            var maxReserveGainThatWillNotAffectResponseCurve = _getMaxReserveGainThatWillNotAffectResponseCurve();
            var previousEnabled = reserveGainAdjustment.Enabled;
            // Enabled is forced to true for the writes below and restored to its earlier value at
            // the end, so the adjustment's Enabled state is the same after the call as before.
            reserveGainAdjustment.Enabled = true;
            if (shouldAidFunctionLikeDigitalRotary)
            {
                var reserveGain = _otherSideReserveGain.Position;
                if (maxReserveGainThatWillNotAffectResponseCurve.HasValue)
                {
                    // Example: the other side at 12 with a cap of 10 gives 10; the other side at 6
                    // gives 6.
                    var reserveGainToApply = Math.Min(reserveGain, maxReserveGainThatWillNotAffectResponseCurve.Value);
                    reserveGainAdjustment.Position = reserveGainToApply;
                }
            }
            else if (maxReserveGainThatWillNotAffectResponseCurve.HasValue)
            {
                // Example: a default of 8 with a cap of 5 gives 5; with a cap of 20 it stays 8.
                reserveGainAdjustment.Position =
                    Math.Min(_defaultReserve, maxReserveGainThatWillNotAffectResponseCurve.Value);
            }

            reserveGainAdjustment.Enabled = previousEnabled;
        }
    }
}

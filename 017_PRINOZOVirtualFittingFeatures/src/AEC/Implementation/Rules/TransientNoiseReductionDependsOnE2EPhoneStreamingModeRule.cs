/*
 * Ties transient noise reduction to the ear-to-ear phone streaming mode. Any mode other than Off
 * parks the adjustment at position 0 and disables it. Off re-enables it, and only if it was
 * disabled beforehand runs the optional callback with the change's IsDeserializing flag. Repeated
 * Off changes therefore call the callback at most once until streaming disables the adjustment
 * again.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
    /// <summary>
    ///     TransientNoiseReductionDependsOnE2EPhoneStreamingModeRule
    /// </summary>
    /// <seealso cref="IAdjustmentPositionDependencyRule{TPositionType,Boolean}" />
    public class TransientNoiseReductionDependsOnE2EPhoneStreamingModeRule : IAdjustmentPositionDependencyRule<PhoneStreamingMode, int>
    {
        /// <summary>
        /// Optional; may be null, in which case re-enabling happens without any follow-up action.
        /// </summary>
        private readonly Action<bool> _doWhenTransientNoiseReductionEnables;

        public TransientNoiseReductionDependsOnE2EPhoneStreamingModeRule(Action<bool> doWhenTransientNoiseReductionEnables)
        {
            _doWhenTransientNoiseReductionEnables = doWhenTransientNoiseReductionEnables;
        }

        /// <summary>
        ///     Applies the specified changing adjustment.
        /// </summary>
        /// <param name="changingAdjustment">The changing adjustment.</param>
        /// <param name="positionChangeInfo">The position changed event args.</param>
        /// <param name="affectedAdjustment">The affected adjustment.</param>
        public void Apply(IReadOnlyAdjustment<PhoneStreamingMode> changingAdjustment, PositionChangedEventArgs<PhoneStreamingMode> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // Sanity Checks
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Setup
            var adjustment = changingAdjustment;
            var transientNoiseAdjustment = affectedAdjustment;

            // Enabling, writing 0 and disabling in this order means the write happens while the
            // adjustment is enabled, and it always ends disabled at 0 whatever its earlier state.
            if (adjustment.Position != PhoneStreamingMode.Off)
            {
                transientNoiseAdjustment.Enabled = true;
                transientNoiseAdjustment.Position = 0;
                transientNoiseAdjustment.Enabled = false;
            }
            else
            {
                // Read before enabling so the callback fires only on a real disabled-to-enabled
                // transition.
                var wasDisabled = !transientNoiseAdjustment.Enabled;
                transientNoiseAdjustment.Enabled = true;

                if (wasDisabled)
                {
                    // The callback receives IsDeserializing so it can treat loaded values
                    // differently from live changes.
                    _doWhenTransientNoiseReductionEnables?.Invoke(positionChangeInfo.IsDeserializing);
                }
            }
        }
    }
}

/*
 * Decides whether DNN-based spatial awareness is available and whether it is on. It is available
 * only when DNN directionality is on and the mode is Adaptive; in every other case it is forced
 * off and disabled. When it is available and positions are not being deserialized, frequency
 * translation turns it off. Without frequency translation it is turned on unless the other side
 * reports itself ineligible.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class DnnBasedSpatialAwarenessEnabledDependsOnDirectionalityAndFrequencyTranslationPositionsRule
    {
        private IAdjustment<bool> _dnnBasedSpatialAwarenessAdjustment;
        private IAdjustment<DirectionalityMode> _directionalityAdjustment;
        private IAdjustment<bool> _dnnDirectionalityEnabledAdjustment;
        private IAdjustment<bool> _frequencyTranslationEnabledAdjustment;

        /// <summary>
        /// A null result means unknown and does not block turning spatial awareness on; only an
        /// explicit false does. It is invoked only on the path where frequency translation is off.
        /// </summary>
        private readonly Func<bool?> _otherSideEligibleForDnnSa;

        public DnnBasedSpatialAwarenessEnabledDependsOnDirectionalityAndFrequencyTranslationPositionsRule(
            IAdjustment<bool> dnnBaseSpatialAwarenessAdjustment,
            IAdjustment<DirectionalityMode> directionalityAdjustment,
            IAdjustment<bool> frequencyTranslationEnabledAdjustment,
            IAdjustment<bool> dnnDirectionalityEnabledAdjustment,
            Func<bool?> otherSideIsEligibleForDnnSa)
        {
            _dnnBasedSpatialAwarenessAdjustment = dnnBaseSpatialAwarenessAdjustment.ThrowIfNull(nameof(dnnBaseSpatialAwarenessAdjustment));
            // Only the spatial awareness adjustment is required. The other adjustments may be null
            // and then read as false in Apply.
            _directionalityAdjustment = directionalityAdjustment;
            _dnnDirectionalityEnabledAdjustment = dnnDirectionalityEnabledAdjustment;
            _frequencyTranslationEnabledAdjustment = frequencyTranslationEnabledAdjustment;
            _otherSideEligibleForDnnSa = otherSideIsEligibleForDnnSa;
        }

        public void Apply(bool isDeserializing)
        {
            // Each read uses ?. with an equality test, so a missing adjustment yields false. A
            // missing DNN directionality or directionality adjustment therefore sends Apply to the
            // forced-off branch.
            var binauralCompatDnnDirectionalityEnabled = _dnnDirectionalityEnabledAdjustment?.Position == true;
            var isAdaptiveDir = _directionalityAdjustment?.Position == DirectionalityMode.Adaptive;
            var frequencyTranslationEnabled = _frequencyTranslationEnabledAdjustment?.Position == true;
            var dnnBasedSaEnabled = _dnnBasedSpatialAwarenessAdjustment?.Position == true;

            if (binauralCompatDnnDirectionalityEnabled && isAdaptiveDir)
            {
                _dnnBasedSpatialAwarenessAdjustment.Enabled = true;

                // During deserialization only the Enabled flag is updated; the loaded position is
                // kept.
                if (!isDeserializing)
                {
                    // Example: frequency translation on and SA on gives SA off; frequency
                    // translation on and SA off changes nothing; frequency translation off with
                    // the other side true or null gives SA on; with false the position is left as
                    // is.
                    if (frequencyTranslationEnabled && dnnBasedSaEnabled)
                    {
                        _dnnBasedSpatialAwarenessAdjustment.Position = false;
                    }
                    else if (!frequencyTranslationEnabled && _otherSideEligibleForDnnSa() != false)
                    {
                        _dnnBasedSpatialAwarenessAdjustment.Position = true;
                    }
                }
            }
            else
            {
                _dnnBasedSpatialAwarenessAdjustment.ForcePositionAndDisable(false);
            }
        }
    }
}

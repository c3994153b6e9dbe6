/*
 * Switches the tinnitus increase and decrease indicators off when the reserve output reaches its
 * minimum enabled position while the attenuation limit is at its maximum enabled position, and
 * back on when either one leaves that corner. Apply receives the adjustment that is changing along
 * with its old and new positions, and compares them against the other adjustment's current
 * position. Nothing happens unless some tinnitus indicator is already enabled. Other tinnitus
 * indicators are never touched, so they keep this rule active after increase and decrease are
 * switched off.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class TinnitusIndicatorsDepenedOnTinnitusVolumeControlLevelsRule
    {
        private readonly IAdjustment<int> _reserveOutputAdjustment;
        private readonly IAdjustment<int> _attenuationLimitAdjustment;

        private readonly IIndicator _tinnitusIncreaseIndicator;
        private readonly IIndicator _tinnitusDecreaseIndicator;
        private readonly IEnumerable<IIndicator> _tinnitusIndicators;

        public TinnitusIndicatorsDepenedOnTinnitusVolumeControlLevelsRule(
            ITinnitusFeature tinnitusFeature,
            IEnumerable<IIndicator> tinnitusIndicators)
        {
            tinnitusFeature.ThrowIfNull(nameof(tinnitusFeature));
            _reserveOutputAdjustment = tinnitusFeature.ReserveOutput;
            _attenuationLimitAdjustment = tinnitusFeature.AttenuationLimit;
            _tinnitusIndicators = tinnitusIndicators.ThrowIfNullOrEmpty(nameof(tinnitusIndicators));

            // First requires the list to contain both an increase and a decrease indicator; the
            // constructor fails otherwise.
            _tinnitusIncreaseIndicator = tinnitusIndicators.First(x => x.IndicatorType == IndicatorEvent.TinnitusIncrease);
            _tinnitusDecreaseIndicator = tinnitusIndicators.First(x => x.IndicatorType == IndicatorEvent.TinnitusDecrease);
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo)
        {
            // The rule only toggles indicators that are already in use; turning them on from an
            // all-off state is left to other callers.
            if (!TinnitusIndicatorsAlreadyEnabled())
                return;

            // The first flag means a corner boundary was crossed and the indicators must be
            // written; the second holds the value to write.
            var tinninitusIndicatorsEnabled = false;
            var newTinnitusIndicatorsEnabled = false;

            // Both bounds come from the enabled positions only, so disabled positions never count
            // as the minimum or the maximum.
            var minimumReserveOutput = _reserveOutputAdjustment.GetEnabledPositions().Min();
            var maximumAttenuationLimit = _attenuationLimitAdjustment.GetEnabledPositions().Max();

            // The changing adjustment is matched by reference against the two stored adjustments;
            // any other adjustment leaves both flags false.
            if (changingAdjustment == _attenuationLimitAdjustment)
            {
                // Example: reserve output at its minimum 0, attenuation moving -6 → 0 where 0 is
                // the maximum disables both indicators; moving 0 → -6 enables them again; moving
                // -12 → -6 changes nothing.
                if (_reserveOutputAdjustment.Position == minimumReserveOutput)
                {
                    if (positionChangeInfo.NewPosition == maximumAttenuationLimit)
                    {
                        tinninitusIndicatorsEnabled = true;
                        newTinnitusIndicatorsEnabled = false;
                    }
                    else if (positionChangeInfo.OldPosition == maximumAttenuationLimit)
                    {
                        tinninitusIndicatorsEnabled = true;
                        newTinnitusIndicatorsEnabled = true;
                    }
                }
            }
            else if (changingAdjustment == _reserveOutputAdjustment)
            {
                // Same corner test with the roles swapped: the attenuation limit must sit at its
                // maximum while the reserve output crosses its minimum.
                if (_attenuationLimitAdjustment.Position == maximumAttenuationLimit)
                {
                    if (positionChangeInfo.NewPosition == minimumReserveOutput)
                    {
                        tinninitusIndicatorsEnabled = true;
                        newTinnitusIndicatorsEnabled = false;
                    }
                    else if (positionChangeInfo.OldPosition == minimumReserveOutput)
                    {
                        tinninitusIndicatorsEnabled = true;
                        newTinnitusIndicatorsEnabled = true;
                    }
                }
            }

            if (tinninitusIndicatorsEnabled)
            {
                // Both indicators always get the same value, and the deserializing flag comes from
                // the position change event.
                _tinnitusIncreaseIndicator.SetEnabledAdjustmentPositionAndState(newTinnitusIndicatorsEnabled, positionChangeInfo.IsDeserializing);
                _tinnitusDecreaseIndicator.SetEnabledAdjustmentPositionAndState(newTinnitusIndicatorsEnabled, positionChangeInfo.IsDeserializing);
            }
        }

        private bool TinnitusIndicatorsAlreadyEnabled()
        {
            return _tinnitusIndicators.Any(i => i.Enabled.Enabled);
        }
    }
}

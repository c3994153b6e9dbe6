/*
 * Reacts to a change in an integer adjustment by enabling a boolean adjustment and setting its
 * position to true, but only when the held indicator is of type BalanceMax or BalanceMin. Other
 * indicator types leave the affected adjustment untouched. The deserializing flag is the only part
 * of the change details that is read.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.Common.Extensions.System;

    public class EnableCrosBalanceIndicatorsRule : IAdjustmentPositionDependencyRule<int, bool>
    {
        private readonly IIndicator _balanceIndicator;

        public EnableCrosBalanceIndicatorsRule(IIndicator balanceIndicator)
        {
            _balanceIndicator = balanceIndicator.ThrowIfNull(nameof(balanceIndicator));
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            // Returning early during deserialization leaves the affected adjustment exactly as the
            // restore set it.
            if (positionChangeInfo.IsDeserializing)
            {
                return;
            }

            if (_balanceIndicator.IndicatorType == IndicatorEvent.BalanceMax)
            {
                affectedAdjustment.Enabled = true;
                affectedAdjustment.Position = true;
            }
            else if (_balanceIndicator.IndicatorType == IndicatorEvent.BalanceMin)
            {
                affectedAdjustment.Enabled = true;
                affectedAdjustment.Position = true;
            }
        }
    }
}

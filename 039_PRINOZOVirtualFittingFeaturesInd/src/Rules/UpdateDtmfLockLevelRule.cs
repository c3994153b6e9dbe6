/*
 * Copies a level onto the DTMF lock indicator, but only while it is enabled: the FavoriteButton
 * level takes precedence, and the T2Wake level is used only when FavoriteButton is absent or
 * disabled. The copied value snaps to the closest enabled level position. The indexer means the
 * feature must contain a DtmfLock indicator when the rule is built.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class UpdateDtmfLockLevelRule
    {
        private readonly IIndicatorsFeature _indicatorsFeature;
        private readonly IIndicator _dtmfLockIndicator;

        public UpdateDtmfLockLevelRule(IIndicatorsFeature indicatorsFeature)
        {
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
            _dtmfLockIndicator = _indicatorsFeature.Indicators[IndicatorEvent.DtmfLock];
        }

        public void Apply()
        {
            if (!_dtmfLockIndicator.Enabled.Position)
                return;

            if (_indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.FavoriteButton, out var indicator) && indicator.Enabled.Position)
                _dtmfLockIndicator.Level.SetClosestEnabledPosition(indicator.Level.Position);
            else if (_indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.T2Wake, out indicator) && indicator.Enabled.Position)
                _dtmfLockIndicator.Level.SetClosestEnabledPosition(indicator.Level.Position);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.VolumeControl;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Turns the volume increase and decrease cues off when the reserve gain is at its minimum and the attenuation
    /// limit at its maximum, because then there is no volume range left to step through. Leaving that combination
    /// turns them back on. The volume form of <see cref="TinnitusIndicatorsDepenedOnTinnitusVolumeControlLevelsRule"/>.
    /// </summary>
    public class VolumeIndicatorsDependOnVolumeControlLevelsRule
    {
        private readonly IAdjustment<int> _reserveGainAdjustment;
        private readonly IAdjustment<int> _attenuationLimitAdjustment;
        private readonly IEnumerable<IIndicator> _volumeControlIndicators;

        public VolumeIndicatorsDependOnVolumeControlLevelsRule(IVolumeControlFeature volumeControlFeature, IEnumerable<IIndicator> volumeControlIndicators)
        {
            volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _reserveGainAdjustment = volumeControlFeature.ReserveGain;
            _attenuationLimitAdjustment = volumeControlFeature.AttenuationLimit;
            _volumeControlIndicators = volumeControlIndicators.ThrowIfNullOrEmpty(nameof(volumeControlIndicators));
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo)
        {
            // Does nothing while every volume cue is unavailable, so this rule never enables cues that the method of
            // control rule turned off.
            if (_reserveGainAdjustment == null || _attenuationLimitAdjustment == null || !_volumeControlIndicators.Any(i => i.Enabled.Enabled))
                return;

            var minimumReserveGain = _reserveGainAdjustment.GetEnabledPositions().Min();
            var maximumAttenuationLimit = _attenuationLimitAdjustment.GetEnabledPositions().Max();
            bool? newIndicatorsEnabled = null;

            if (changingAdjustment == _attenuationLimitAdjustment && _reserveGainAdjustment.Position == minimumReserveGain)
            {
                newIndicatorsEnabled = positionChangeInfo.NewPosition == maximumAttenuationLimit ? false
                    : positionChangeInfo.OldPosition == maximumAttenuationLimit ? true : null;
            }
            else if (changingAdjustment == _reserveGainAdjustment && _attenuationLimitAdjustment.Position == maximumAttenuationLimit)
            {
                newIndicatorsEnabled = positionChangeInfo.NewPosition == minimumReserveGain ? false
                    : positionChangeInfo.OldPosition == minimumReserveGain ? true : null;
            }

            if (newIndicatorsEnabled.HasValue)
            {
                foreach (var indicator in _volumeControlIndicators.Where(i => i.IndicatorType.IsIncreaseIndicator || i.IndicatorType.IsDecreaseIndicator))
                {
                    indicator.SetEnabledAdjustmentPositionAndState(newIndicatorsEnabled.Value, positionChangeInfo.IsDeserializing);
                }
            }
        }
    }
}

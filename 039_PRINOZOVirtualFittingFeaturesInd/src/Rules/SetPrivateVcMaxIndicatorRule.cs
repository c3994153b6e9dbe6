/*
 * Keeps the private VC-max indicator and the public indicators in step, in both directions. Apply
 * copies the enabled state, frequency and level from a public source indicator into the private
 * one, then sets the private style. UpdatePublicIndicators copies the private values back out. The
 * public indicator used depends on PrivateVcMaxDependsOnVcIncrease. It is the VC-increase
 * indicator when that indicator exists, Scheme2 is active and at most one upward step is usable;
 * otherwise it is _vcMax.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.VolumeControl;

    public class SetPrivateVcMaxIndicatorRule
    {
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IIndicator _vcMax;
        /// <summary>
        /// Optional. When it is null, the private indicator always follows _vcMax.
        /// </summary>
        private readonly IIndicator _vcIncrease;

        private readonly IIndicator _privateVcMax;
        private readonly IIndicatorsFeature _indicatorsFeature;

        public SetPrivateVcMaxIndicatorRule(IIndicator privateVcMax, IVolumeControlFeature volumeControlFeature, IIndicator vcMax, IIndicator vcIncrease, IIndicatorsFeature indicatorsFeature)
        {
            _privateVcMax = privateVcMax.ThrowIfNull(nameof(privateVcMax));
            _volumeControlFeature = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _vcMax = vcMax.ThrowIfNull(nameof(vcMax));
            _vcIncrease = vcIncrease;
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
        }

        /// <summary>
        /// Each flag selects one property group to copy. The style is set on every
        /// non-deserializing call, whatever the flags are.
        /// </summary>
        public void Apply(bool isDeserializing, bool integralProperties, bool nonIntegralProperties, bool levelProperty)
        {
            if (isDeserializing) return;

            IIndicator indicatorToSpy;
            IndicatorStyle style;

            if (this.PrivateVcMaxDependsOnVcIncrease())
            {
                indicatorToSpy = _vcIncrease;
                // With exactly one usable upward step the style is VolumeControlScheme2FourBeeps.
                // With zero steps it is VolumeControlScheme2OneBeep.
                style = _volumeControlFeature.NumberOfUsableStepsUpward == 1 ? IndicatorStyle.VolumeControlScheme2FourBeeps : IndicatorStyle.VolumeControlScheme2OneBeep;
            }
            else
            {
                indicatorToSpy = _vcMax;
                // Otherwise the private style is a direct copy of the public _vcMax style.
                style = _vcMax.IndicatorStyle.Position;
            }

            // isDeserializing is passed as false because the early return above has already
            // excluded deserialization.
            if (integralProperties) _privateVcMax.SetEnabledAdjustmentPositionAndState(indicatorToSpy.Enabled.Position, isDeserializing: false);
            if (nonIntegralProperties) _privateVcMax.Frequency.TrySetPosition(indicatorToSpy.Frequency.Position);
            // Level is read through As<IAdjustment<int>>() to obtain an integer position to copy.
            if (levelProperty) _privateVcMax.Level.TrySetPosition(indicatorToSpy.Level.As<IAdjustment<int>>().Position);

            _privateVcMax.IndicatorStyle.TrySetPosition(style);
        }

        /// <summary>
        /// Reverse direction: pushes the private indicator's values to whichever public indicator
        /// it currently depends on.
        /// </summary>
        public void UpdatePublicIndicators()
        {
            var isVcIncreaseIndicator = this.PrivateVcMaxDependsOnVcIncrease();
            if (isVcIncreaseIndicator)
            {
                // When VC-increase is the target, _vcMax is reset. It is disabled, its frequency
                // position is set to 1000, its level to the default tone level and its style to
                // plain VolumeControlScheme2.
                _vcMax.SetEnabledAdjustmentPositionAndState(false, isDeserializing: false);
                _vcMax.Frequency.TrySetPosition(1000);
                _vcMax.Level.TrySetPosition(_indicatorsFeature.GetDefaultLevels(_vcMax)
                                                              .ToneLevel);
                _vcMax.IndicatorStyle.TrySetPosition(IndicatorStyle.VolumeControlScheme2);
            }

            var indicatorToUpdate = isVcIncreaseIndicator ? _vcIncrease : _vcMax;
            indicatorToUpdate.SetEnabledAdjustmentPositionAndState(_privateVcMax.Enabled.Position, isDeserializing: false);
            indicatorToUpdate.Frequency.TrySetPosition(_privateVcMax.Frequency.Position);
            indicatorToUpdate.Level.TrySetPosition(_privateVcMax.Level.As<IAdjustment<int>>()
                                                                .Position);
            // The detailed private styles collapse to two public ones. VolumeControlScheme1 stays
            // as it is, and any other style, such as VolumeControlScheme2FourBeeps, becomes
            // VolumeControlScheme2.
            indicatorToUpdate.IndicatorStyle.TrySetPosition(_privateVcMax.IndicatorStyle.Position == IndicatorStyle.VolumeControlScheme1 ? IndicatorStyle.VolumeControlScheme1 : IndicatorStyle.VolumeControlScheme2);           
        }

        /// <summary>
        /// A null scheme adjustment compares unequal to Scheme2, so the result is false and _vcMax
        /// is used.
        /// </summary>
        private bool PrivateVcMaxDependsOnVcIncrease() => _vcIncrease != null && _indicatorsFeature.VolumeControlSchemeAdjustment?.Position == IndicatorVolumeControlScheme.Scheme2 && _volumeControlFeature.NumberOfUsableStepsUpward <= 1;
    }
}

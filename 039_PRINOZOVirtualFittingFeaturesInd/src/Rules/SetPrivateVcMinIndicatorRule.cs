/*
 * Keeps the private VC-min indicator and the public indicators in step, in both directions, as the
 * max rule does upward. Apply pulls the selected property groups from a public source into the
 * private indicator and sets its style. UpdatePublicIndicators pushes the private values back.
 * VC-decrease is the public partner only when it exists, Scheme2 is active and at most one
 * downward step is usable; otherwise _vcMin is used.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.VolumeControl;

    public class SetPrivateVcMinIndicatorRule
    {
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IIndicator _vcMin;
        /// <summary>
        /// Optional. When it is null, the private indicator always follows _vcMin.
        /// </summary>
        private readonly IIndicator _vcDecrease;

        private readonly IIndicator _privateVcMin;
        private readonly IIndicatorsFeature _indicatorsFeature;

        public SetPrivateVcMinIndicatorRule(IIndicator privateVcMin, IVolumeControlFeature volumeControlFeature, IIndicator vcMin, IIndicator vcDecrease, IIndicatorsFeature indicatorsFeature)
        {
            _privateVcMin = privateVcMin.ThrowIfNull(nameof(privateVcMin));
            _volumeControlFeature = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _vcMin = vcMin.ThrowIfNull(nameof(vcMin));
            _vcDecrease = vcDecrease;
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
        }

        /// <summary>
        /// The flags choose which property groups to copy. The style is set on every
        /// non-deserializing call regardless of them.
        /// </summary>
        public void Apply(bool isDeserializing, bool integralProperties, bool nonIntegralProperties, bool levelProperty)
        {
            if (isDeserializing) return;

            IIndicator indicatorToSpy;
            IndicatorStyle style;

            if (this.PrivateVcMinDependsOnVcDecrease())
            {
                indicatorToSpy = _vcDecrease;
                // Unlike the max rule, this style does not depend on the step count. It is always
                // VolumeControlScheme2TwoBeeps.
                style = IndicatorStyle.VolumeControlScheme2TwoBeeps;
            }
            else
            {
                indicatorToSpy = _vcMin;
                // Otherwise the private style copies the public _vcMin style directly.
                style = _vcMin.IndicatorStyle.Position;
            }

            // isDeserializing is passed as false because deserialization has already returned
            // above.
            if (integralProperties) _privateVcMin.SetEnabledAdjustmentPositionAndState(indicatorToSpy.Enabled.Position, isDeserializing: false);
            if (nonIntegralProperties) _privateVcMin.Frequency.TrySetPosition(indicatorToSpy.Frequency.Position);
            if (levelProperty) _privateVcMin.Level.TrySetPosition(indicatorToSpy.Level.As<IAdjustment<int>>().Position);

            _privateVcMin.IndicatorStyle.TrySetPosition(style);
        }

        /// <summary>
        /// Reverse direction: writes the private indicator's values to whichever public indicator
        /// it currently depends on.
        /// </summary>
        public void UpdatePublicIndicators()
        {
            var isVcDecreaseIndicator = PrivateVcMinDependsOnVcDecrease();
            if (isVcDecreaseIndicator)
            {
                // When VC-decrease is the target, _vcMin is reset. It is disabled, its frequency
                // position is set to 1000, its level to the default tone level and its style to
                // plain VolumeControlScheme2.
                _vcMin.SetEnabledAdjustmentPositionAndState(false, isDeserializing: false);
                _vcMin.Frequency.TrySetPosition(1000);
                _vcMin.Level.TrySetPosition(_indicatorsFeature.GetDefaultLevels(_vcMin)
                                                              .ToneLevel);
                _vcMin.IndicatorStyle.TrySetPosition(IndicatorStyle.VolumeControlScheme2);
            }

            var indicatorToUpdate = isVcDecreaseIndicator ? _vcDecrease : _vcMin;
            indicatorToUpdate.SetEnabledAdjustmentPositionAndState(_privateVcMin.Enabled.Position, isDeserializing: false);
            indicatorToUpdate.Frequency.TrySetPosition(_privateVcMin.Frequency.Position);
            indicatorToUpdate.Level.TrySetPosition(_privateVcMin.Level.As<IAdjustment<int>>()
                                                                .Position);
            // VolumeControlScheme1 passes through unchanged. Every other private style, such as
            // VolumeControlScheme2TwoBeeps, becomes VolumeControlScheme2.
            indicatorToUpdate.IndicatorStyle.TrySetPosition(_privateVcMin.IndicatorStyle.Position == IndicatorStyle.VolumeControlScheme1 ? IndicatorStyle.VolumeControlScheme1 : IndicatorStyle.VolumeControlScheme2);           
        }

        /// <summary>
        /// Uses the downward step count, unlike the max rule. A null scheme adjustment makes the
        /// result false.
        /// </summary>
        private bool PrivateVcMinDependsOnVcDecrease() => _vcDecrease != null && _indicatorsFeature.VolumeControlSchemeAdjustment?.Position == IndicatorVolumeControlScheme.Scheme2 && _volumeControlFeature.NumberOfUsableStepsDownward <= 1;
    }
}

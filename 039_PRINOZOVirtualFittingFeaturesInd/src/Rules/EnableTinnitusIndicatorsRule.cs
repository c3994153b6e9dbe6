/*
 * Enables tinnitus indicators when any tinnitus preset has its stimulus enabled and a user control
 * path for tinnitus exists. TinnitusDecrease and TinnitusIncrease also require the tinnitus
 * feature to support level steps. Outside deserialization, an enabled TinnitusHome indicator has
 * its position reset to false. The helper checks are re-evaluated for each indicator.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using System;
    using System.Linq;

    using PRINOZO.Common.Extensions.System;

    public class EnableTinnitusIndicatorsRule
    {
        private readonly ITinnitusFeature _tinnitusFeature;

        private readonly IEnumerable<IIndicator> _tinnitusIndicators;

        /// <summary>
        /// May be null, in which case UserControlHasTinnitusIntent returns false and every
        /// indicator is disabled.
        /// </summary>
        private readonly IUserControlsFeature _userControlsFeature;

        public EnableTinnitusIndicatorsRule(
            ITinnitusFeature tinnitusFeature,
            IUserControlsFeature userControlsFeature,
            IEnumerable<IIndicator> tinnitusIndicators)
        {
            _tinnitusFeature = tinnitusFeature.ThrowIfNull(nameof(tinnitusFeature));
            _userControlsFeature = userControlsFeature;
            _tinnitusIndicators = tinnitusIndicators.ThrowIfNull(nameof(tinnitusIndicators));
        }

        public void Apply(bool isDeserializing = false)
        {
            foreach (var tinnitusIndicator in _tinnitusIndicators)
            {
                var indicator = tinnitusIndicator;
                if (indicator.IndicatorType == IndicatorEvent.TinnitusDecrease
                    || indicator.IndicatorType == IndicatorEvent.TinnitusIncrease)
                {
                    //hide these indicators when feature is not a step feature 
                    indicator.SetEnabledAdjustmentPositionAndState(
                        TinnitusStimulusEnabled() && UserControlHasTinnitusIntent() && TinnutusFeatureSupportsTinnitusLevelSteps(), isDeserializing);
                }
                else
                {
                    //These indicators don't care about tinnitus feature configuration
                    indicator.SetEnabledAdjustmentPositionAndState(TinnitusStimulusEnabled() && UserControlHasTinnitusIntent(), isDeserializing);
                }

                if (!isDeserializing && tinnitusIndicator.Enabled.Enabled && tinnitusIndicator.IndicatorType == IndicatorEvent.TinnitusHome)
                {
                    //Set it to false so the memory won't get overridden chronologically during preset activation
                    tinnitusIndicator.Enabled.Position = false;
                }
            }
        }

        private bool TinnitusStimulusEnabled()
        {
            // With no tinnitus presets, Any returns false.
            return _tinnitusFeature.FeaturePresets.Any(x => x.IsStimulusEnabled());
        }

        /// <summary>
        /// True when the tinnitus generator user control, the other-side tinnitus level E2E
        /// function or the touch tone remote control is enabled. A null user controls feature makes
        /// each comparison with true fail.
        /// </summary>
        private bool UserControlHasTinnitusIntent()
        {
            //Testing for push button here (tinnitus on/off) (we've already tested for the tinnitus stimulus)
            if (_userControlsFeature?.IsUserControlTypeEnabled(UserControlFunctionType.TinnitusGeneratorControl) == true
                || _userControlsFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.TinnitusLevel) == true)
            {
                return true;
            }

            return _userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position == true;
        }

        private bool TinnutusFeatureSupportsTinnitusLevelSteps()
        {
            // Steps count as supported when there is any reserve output, or when the size of the
            // attenuation limit differs from one step. Example: ReserveOutput 0, AttenuationLimit
            // -6 and StepSize 6 give |-6| == 6, so the result is false.
            return _tinnitusFeature != null && (_tinnitusFeature.ReserveOutput.Position != 0 || Math.Abs(_tinnitusFeature.AttenuationLimit.Position) != _tinnitusFeature.StepSize.Position);
        }
    }
}

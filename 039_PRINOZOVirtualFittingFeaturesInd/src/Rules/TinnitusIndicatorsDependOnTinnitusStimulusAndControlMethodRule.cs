/*
 * Decides whether the tinnitus indicators are on: they are enabled only when some tinnitus feature
 * preset has its stimulus enabled and at least one user control check reports a tinnitus intent.
 * ApplyForceDefaults recomputes both conditions and applies the result unconditionally.
 * ApplyStimulusChanged and ApplyUserControlChanged each react to one side changing: they require
 * the other side to already hold, the indicators to differ from the incoming value, and the live
 * state to match that value. All three entry points end in Apply, which additionally keeps the
 * increase and decrease indicators off unless the tinnitus feature supports level steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class TinnitusIndicatorsDependOnTinnitusStimulusAndControlMethodRule
    {
        private readonly ITinnitusFeature _tinnitusFeature;
        private readonly IEnumerable<IIndicator> _tinnitusIndicators;
        /// <summary>
        /// Three intent checks whose order matters: ApplyForceDefaults can drop the last one, the
        /// touch tone remote check, by taking all but the final entry.
        /// </summary>
        private readonly IList<Func<bool>> _userControlFunctions;

        public TinnitusIndicatorsDependOnTinnitusStimulusAndControlMethodRule(ITinnitusFeature tinnitusFeature, IUserControlsFeature userControlsFeature, IEnumerable<IIndicator> tinnitusIndicators)
        {
            _tinnitusFeature = tinnitusFeature.ThrowIfNull(nameof(tinnitusFeature));
            _tinnitusIndicators = tinnitusIndicators.ThrowIfNullOrEmpty(nameof(tinnitusIndicators));

            // The lambdas capture userControlsFeature and read it only when evaluated, so each
            // check reflects the current state; with a null feature the null-conditional operators
            // make every check false, which means no intent.
            _userControlFunctions = new List<Func<bool>>
            {
                () => userControlsFeature?.IsUserControlTypeEnabled(UserControlFunctionType.UserControlTinnitusLevel) ?? false,
                () => userControlsFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.TinnitusLevel) ?? false,
                () => userControlsFeature?.SupportedT2RemoteType == T2RemoteControlType.TouchTone &&
                    (userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position ?? false)
            };
        }

        public void ApplyForceDefaults(bool isDeserializing = false, bool shouldSkipRemoteControlCheck = false)
        {
            // Sets the cues from the current state without checking whether anything changed. Skipping the remote
            // control check leaves the touch tone remote (the last intent check) out.
            var userControlHasTinnitusIntent = shouldSkipRemoteControlCheck
                ? _userControlFunctions.Take(_userControlFunctions.Count - 1).Any(f => f())
                : UserControlHasTinnitusIntent();
            Apply(TinnitusStimulusEnabled() && userControlHasTinnitusIntent, isDeserializing);
        }

        /// <summary>
        /// Only applies when the stimulus actually changed.
        /// </summary>
        public void ApplyStimulusChanged(bool stimulusEnabled, bool isDeserializing = false)
        {
            // A stimulus change only matters if a user control already gives intent; otherwise the
            // indicators stay as they are.
            if (!UserControlHasTinnitusIntent())
                return;
            // Already enabled means any indicator is enabled, so a mixed state counts as enabled
            // and a true request returns here.
            if (stimulusEnabled == TinnitusIndicatorsAlreadyEnabled())
                return;

            // Example: stimulusEnabled is true, but no preset reports its stimulus enabled yet, so
            // nothing is applied now.
            if (stimulusEnabled != TinnitusStimulusEnabled())
                return; // This is a compound change on different physical parameters.  These will be applied later when they are set.

            Apply(stimulusEnabled, isDeserializing);
        }

        /// <summary>
        /// Only applies when the user control actually changed.
        /// </summary>
        public void ApplyUserControlChanged(bool userControlEnabled, bool isDeserializing = false)
        {
            // Mirror of ApplyStimulusChanged with the roles swapped: the stimulus must already be
            // on before a user control change can matter.
            if (!TinnitusStimulusEnabled())
                return;
            if (userControlEnabled == TinnitusIndicatorsAlreadyEnabled())
                return;

            if (userControlEnabled != UserControlHasTinnitusIntent())
                return; // This is a compound change on different physical parameters.  These will be applied later when they are set.

            Apply(userControlEnabled, isDeserializing);
        }

        private void Apply(bool shouldEnable, bool isDeserializing = false)
        {
            foreach (var indicator in _tinnitusIndicators)
            {
                // Increase and decrease need the extra level step check; every other tinnitus
                // indicator follows shouldEnable directly.
                if (indicator.IndicatorType == IndicatorEvent.TinnitusDecrease || indicator.IndicatorType == IndicatorEvent.TinnitusIncrease)
                    indicator.SetEnabledAdjustmentPositionAndState(shouldEnable && TinnutusFeatureSupportsTinnitusLevelSteps(), isDeserializing);
                else
                    indicator.SetEnabledAdjustmentPositionAndState(shouldEnable, isDeserializing);
            }
        }

        private bool TinnitusStimulusEnabled()
        {
            return _tinnitusFeature.FeaturePresets.Any(x => x.IsStimulusEnabled());
        }

        private bool UserControlHasTinnitusIntent()
        {
            return _userControlFunctions.Any(f => f());
        }

        private bool TinnutusFeatureSupportsTinnitusLevelSteps()
        {
            // Example: ReserveOutput 0, AttenuationLimit -6 and StepSize 6 give |-6| == 6, so
            // false; an AttenuationLimit of -12 instead gives true.
            return _tinnitusFeature != null &&
                (_tinnitusFeature.ReserveOutput.Position != 0 || Math.Abs(_tinnitusFeature.AttenuationLimit.Position) != _tinnitusFeature.StepSize.Position);
        }

        private bool TinnitusIndicatorsAlreadyEnabled()
        {
            // Reads the Enabled flag of each indicator's Enabled adjustment, not that adjustment's
            // Position.
            return _tinnitusIndicators.Any(i => i.Enabled.Enabled);
        }
    }
}

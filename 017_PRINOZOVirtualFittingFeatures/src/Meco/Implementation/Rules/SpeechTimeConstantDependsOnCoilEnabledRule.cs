/*
 * Sets the speech time constant from the signal configuration. Coil enabled gives CoilEnabled.
 * Otherwise the result is CoilDisabled, or CoilDisabledWithMandarin when the Mandarin flag is
 * true. Apply takes no arguments and reads the three adjustments held since construction.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// SignalConfiguration.CoilEnabledがTrueの場合はSpeechTimeConstant.CoilEnabled、falseの場合はCoilDisabled(Mandarinパラメータ使用時はCoilDisabledWithMandarin)を設定する(MecoFeature)
    /// </summary>
    public class SpeechTimeConstantDependsOnCoilEnabledRule
    {
        private readonly IReadOnlyAdjustment<bool> _usesMandarinParameters;

        /// <summary>
        /// Rule参照元のAdjustment
        /// </summary>
        private readonly IReadOnlyAdjustment<SignalConfigurationMode> _signalConfigurationAdjustment;

        /// <summary>
        /// Rule変更対象のAdjustment
        /// </summary>
        private readonly IAdjustment<SpeechTimeConstant> _speechTimeConstantAdjustment;

        public SpeechTimeConstantDependsOnCoilEnabledRule(IReadOnlyAdjustment<bool> usesMandarinParameters,
            IReadOnlyAdjustment<SignalConfigurationMode> signalConfigurationAdjustment,
            IAdjustment<SpeechTimeConstant> speechTimeConstantAdjustment)
        {
            // Only the target adjustment is null-checked. The two sources may be null, and the
            // null-conditional reads in Apply then treat them as false.
            speechTimeConstantAdjustment.ThrowIfNull(nameof(speechTimeConstantAdjustment));

            _usesMandarinParameters = usesMandarinParameters;
            _signalConfigurationAdjustment = signalConfigurationAdjustment;
            _speechTimeConstantAdjustment = speechTimeConstantAdjustment;
        }

        /// <summary>
        /// Ruleの適用
        /// </summary>
        public void Apply()
        {
            // A null configuration adjustment, a null position or CoilEnabled being false all lead
            // to the coil-disabled branch.
            if (_signalConfigurationAdjustment?.Position?.CoilEnabled ?? false)
            {
                _speechTimeConstantAdjustment.Position = SpeechTimeConstant.CoilEnabled;
            }
            else
            {
                // A null Mandarin adjustment, or a false position, selects plain CoilDisabled.
                _speechTimeConstantAdjustment.Position = (_usesMandarinParameters?.Position ?? false)
                    ? SpeechTimeConstant.CoilDisabledWithMandarin
                    : SpeechTimeConstant.CoilDisabled;
            }
        }
    }
}

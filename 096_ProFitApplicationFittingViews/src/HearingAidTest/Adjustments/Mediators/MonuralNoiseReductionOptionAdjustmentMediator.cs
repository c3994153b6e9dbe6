/*
 * Overrides the label for option position 0 of the noise-reduction adjustment. A side gets the
 * translated custom-value label when its option is enabled, its current preset environment is not
 * telecoil, Mute, Music or a disabled environment, the opposite aid is in a telecoil environment,
 * and ear-to-ear phone streaming is set to something other than Off. Every other position, and
 * position 0 when any condition fails, falls back to the base mediator's name.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Text;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.HearingAidTest.Adjustments.Mediators
{
    public class MonuralNoiseReductionOptionAdjustmentMediator : OptionAdjustmentMediator<int>
    {
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;

        public MonuralNoiseReductionOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, IReadOnlyPair<IFittingInstrument> fittingInstruments, Pair<AdjustmentInfo<int>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager, CancelPositionChangeFunc<int> cancelPositionChangeFunc = null)

            : base(applyChangesBinaurally, optionAdjustmentInfos, eventTransactionManager, cancelPositionChangeFunc)
        {
            _fittingInstruments = fittingInstruments;
        }

        internal override string GetMediatedNameFromPosition(FittingSide side, int position)
        {
            if (position == 0)
            {
                // This side's preset index is also used to look up the opposite side's
                // environment.
                int presetIndex = _fittingInstruments[side].CurrentPresetIndex;
                EnvironmentName environmentName = _fittingInstruments[side].VirtualHearingAid.GetPresetEnvironment(presetIndex);
                // Evaluates to null when the audio input feature or the preset entry is missing,
                // and a null mode keeps the custom label from being chosen.
                IReadOnlyAdjustment<PhoneStreamingMode> ear2EarPhoneStreamingMode = _fittingInstruments[side].VirtualHearingAid?.GetComponent<IAudioInputFeature>()?.FeaturePresets[presetIndex]?.Ear2EarPhoneStreamingMode;
                EnvironmentName oppositeEnvironmentName = _fittingInstruments[side.GetOppositeSide()].VirtualHearingAid.GetPresetEnvironment(presetIndex);
                // Example: the option is enabled on the left, the left preset is in a non-telecoil
                // environment, the right preset is in a telecoil one, and streaming is not Off, so
                // the left position 0 reads as custom; with streaming Off or the right not in
                // telecoil, the base name is used.
                if (OptionAdjustments[side].Enabled && environmentName.IsTelecoilEnvironment == false && environmentName != EnvironmentName.Mute && environmentName != EnvironmentName.Music && environmentName.IsDisabledEnvironment == false && (oppositeEnvironmentName?.IsTelecoilEnvironment == true && ear2EarPhoneStreamingMode?.Position != PhoneStreamingMode.Off && ear2EarPhoneStreamingMode?.Position != null))
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Mediated_Value_Custom);
                }
            }
            return base.GetMediatedNameFromPosition(side, position);
        }
    }
}

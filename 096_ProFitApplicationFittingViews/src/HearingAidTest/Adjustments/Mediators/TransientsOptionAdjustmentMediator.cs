/*
 * Replaces the name of option position 0 of the transients adjustment with the translated
 * custom-value label whenever any blocking condition holds on that side, and otherwise defers to
 * the base mediator. The environment comes from the Position of the preset's environments
 * adjustment rather than from a direct environment lookup.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Text;
namespace ProFit.Application.FittingViews.HearingAidTest.Adjustments.Mediators
{
    public class TransientsOptionAdjustmentMediator : OptionAdjustmentMediator<int>
    {
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;
        public TransientsOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, IReadOnlyPair<IFittingInstrument> fittingInstruments, Pair<AdjustmentInfo<int>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager, CancelPositionChangeFunc<int> cancelPositionChangeFunc = null) : base(applyChangesBinaurally, optionAdjustmentInfos, eventTransactionManager, cancelPositionChangeFunc)
        {
            _fittingInstruments = fittingInstruments;
        }

        internal override string GetMediatedNameFromPosition(FittingSide side, int position)
        {
            if (position == 0)
            {
                int presetIndex = _fittingInstruments[side].CurrentPresetIndex;
                IAdjustment<EnvironmentName> environmentNameAdjustment = _fittingInstruments[side].VirtualHearingAid.GetEnvironmentsAdjustment(presetIndex);
                // Null when the audio input feature or the preset entry is missing, which counts
                // as no streaming and so does not trigger the custom label.
                IReadOnlyAdjustment<PhoneStreamingMode> ear2EarPhoneStreamingMode = _fittingInstruments[side].VirtualHearingAid?.GetComponent<IAudioInputFeature>()?.FeaturePresets[presetIndex]?.Ear2EarPhoneStreamingMode;

                // Any single condition is enough: the option is disabled, the environment is
                // Disabled, Mute or Music, or an ear-to-ear streaming mode is present and not Off.
                // For example, an enabled option in another environment with streaming Off keeps
                // the base name, while the same setup with streaming on shows custom.
                if (!OptionAdjustments[side].Enabled ||
                    (environmentNameAdjustment.Position == EnvironmentName.Disabled) ||
                    (environmentNameAdjustment.Position == EnvironmentName.Mute) ||
                    (environmentNameAdjustment.Position == EnvironmentName.Music) ||
                    (ear2EarPhoneStreamingMode?.Position != PhoneStreamingMode.Off && ear2EarPhoneStreamingMode?.Position != null))
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Mediated_Value_Custom);
                }
            }
            return base.GetMediatedNameFromPosition(side, position);
        }
    }
}

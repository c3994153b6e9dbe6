/*
 * Option mediator for turning frequency lowering on or off that checks for a conflicting setting
 * before switching it on. Turning it on for a side with a conflict asks the user through the
 * injected conflict prompt and applies the change only if the prompt returns true. Any other
 * change is logged and passed straight to the base mediator. Choice index 0 is named as enable and
 * any other index as disable.
 */
using System;
using System.Collections.Generic;

using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.CommonViewModels;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
    public class FrequencyTranslationEnableOptionAdjustmentMediator : OptionAdjustmentMediator<bool>
    {
        private readonly IPromptForSettingConflict _promptForFrequencyLoweringBnrConflict;

        public FrequencyTranslationEnableOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<bool>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager, IPromptForSettingConflict promptForFrequencyLoweringBnrConflict, CancelPositionChangeFunc<bool> cancelPositionChangeFunc = null)
            : base(applyChangesBinaurally, optionAdjustmentInfos, eventTransactionManager, cancelPositionChangeFunc)
        {
            _promptForFrequencyLoweringBnrConflict = promptForFrequencyLoweringBnrConflict;
        }

        internal override void SetSelected(FittingSide side, bool position)
        {
            // Empty when changes apply binaurally, otherwise the side in parentheses such as "
            // (Left)"; a missing delegate counts as not binaural.
            var sideText = (ApplyChangesBinaurally?.Invoke() ?? false) ? string.Empty : $" ({side})";

            if (position &&
                _promptForFrequencyLoweringBnrConflict.IsConflictingSettingEnabled(side.ToSide(),
                    out IList<AdjustmentClassType> anyAdjustmentsClasses))
            {
                // If the user declines, nothing is selected or logged, so the position stays as it
                // was.
                if (_promptForFrequencyLoweringBnrConflict.PromptUserToChangeConflictingSettings(anyAdjustmentsClasses))
                {
                    BasicLogManager.GetLogger(GetType()).Info($"Frequency Lowering{sideText} --> true".MakeSummaryString(), null);
                    base.SetSelected(side, true);
                }
            }
            else
            {
                // Reached when switching off, or when switching on with no conflicting setting on
                // that side.
                BasicLogManager.GetLogger(GetType()).Info($"Frequency Lowering{sideText} --> {position}".MakeSummaryString(), null);
                base.SetSelected(side, position);
            }
        }

        internal override string GetMediatedNameFromOptionAdjustment(FittingSide side, int i)
        {
            switch (i)
            {
                case 0:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ADJ_T_FT_BW_ENABLE);
                default:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ADJ_T_FT_BW_DISABLE);
            }
        }

    }
}

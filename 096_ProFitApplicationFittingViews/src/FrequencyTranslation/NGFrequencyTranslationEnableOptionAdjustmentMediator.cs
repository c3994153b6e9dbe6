/*
 * Option adjustment mediator for switching frequency lowering on or off, checking first for a
 * conflict with BNR. When a side is being enabled and BNR is active on it, the user is prompted,
 * and the value is set only if they agree. Every other change goes straight to the base mediator.
 * Each applied change is logged, with a side suffix unless changes apply to both ears.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
    /// <summary>
    /// This class is required to address Frequency Translation and BNR.
    /// </summary>
    public class NGFrequencyTranslationEnableOptionAdjustmentMediator : OptionAdjustmentMediator<bool>
    {
        /// <summary>
        /// Supplies both the BNR state per side and the dialog that asks the user about the
        /// conflict.
        /// </summary>
        private readonly IPromptForFrequencyLoweringBnrConflict _promptForFrequencyLoweringBnrConflict;

        #region CONSTRUCTOR

        public NGFrequencyTranslationEnableOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, 
            Pair<AdjustmentInfo<bool>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager,
            IPromptForFrequencyLoweringBnrConflict promptForFrequencyLoweringBnrConflict) : base(applyChangesBinaurally,
            optionAdjustmentInfos, eventTransactionManager, null)
        {
            _promptForFrequencyLoweringBnrConflict = promptForFrequencyLoweringBnrConflict;
        }

        #endregion CONSTRUCTOR

        #region PUBLIC METHODS

        /// <summary>
        /// @see base.SetSelected
        /// </summary>
        internal override void SetSelected(FittingSide side, bool position)
        {
            // The ?? binds before the conditional. A null delegate therefore counts as not
            // binaural and gives a suffix such as " (Left)", while binaural application gives an
            // empty suffix.
            var sideText = ApplyChangesBinaurally?.Invoke() ?? false ? string.Empty : $" ({side})";
            // Only enabling is gated. Disabling, or enabling while BNR is off on that side, takes
            // the else branch without a prompt.
            if(position && _promptForFrequencyLoweringBnrConflict.IsBnrEnabled(side.ToSide()))
            {
                // dialog
                var diagResult = _promptForFrequencyLoweringBnrConflict.PromptUserToChangeBnr();

                // If the user declines, nothing is set or logged, so the adjustment keeps its
                // previous value.
                if(diagResult)
                {
                    BasicLogManager.GetLogger(GetType()).Info(("Frequency Lowering" + sideText + " --> true").MakeSummaryString());
                    base.SetSelected(side, true);
                }
                
            }
            else
            {
                BasicLogManager.GetLogger(GetType()).Info(string.Format("Frequency Lowering{0} --> {1}", sideText, position).MakeSummaryString());
                base.SetSelected(side, position);
            }
        }

        #endregion

        #region PRIVATE METHODS

        internal override string GetMediatedNameFromOptionAdjustment(FittingSide side, int i)
        {
            // Index 0 gets the disable text and any other index gets the ask-each-time text,
            // whatever the side.
            return i == 0 ? UITranslator.GetString(ProFitStringKeys.Adjust_Pref_Disable) : UITranslator.GetString(ProFitStringKeys.Ask_Each_Time);
        }

        #endregion
    }
}

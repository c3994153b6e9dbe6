/*
 * Shows and edits whether auto sleep is enabled, using the IsAutoSleepEnabled adjustment of the
 * power management feature. Besides the status text from the base class, it builds a monaural
 * adjustment view model so auto sleep can be toggled from the summary. That view model gets a
 * cancel hook, which asks the user to confirm turning auto sleep on when tinnitus is enabled in
 * any memory.
 */
using System.Collections.Generic;
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PowerManagement;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal class AutoSleepStatus : AdjustmentFeatureStatus<bool>, IChangeableFeatureStatus<bool>
    {
        private readonly IPromptForAutoSleepTinnitusConflict _promptForAutoSleepTinnitusConflict;
        /// <summary>
        /// The toggle's positions in display order: off first, then on.
        /// </summary>
        private readonly List<bool> _orderedPositions = new List<bool>{false, true};

        public AutoSleepStatus(IPromptForAutoSleepTinnitusConflict getPromptForAutoSleepTinnitusConflict)
        {
            _promptForAutoSleepTinnitusConflict = getPromptForAutoSleepTinnitusConflict;
        }

        protected override IAdjustment<bool> GetAdjustment(IVirtualHearingAid vha)
        {
            // A missing hearing aid or power management feature gives null, which IsSupportedBy
            // reports as unsupported.
            if (vha == null)
                return null;

            return vha.GetComponent<IPowerManagementFeature>()?.IsAutoSleepEnabled;
        }

        public override bool IsSupportedBy(IVirtualHearingAid vha)
        {
            return GetAdjustment(vha) != null;
        }

        public override string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.AutoSleep);
        }

        public override ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            // There is no page to navigate to; the setting is changed directly in the summary.
            return null;
        }

        /// <summary>
        /// Returns true to cancel a position change. Turning auto sleep off is never cancelled.
        /// Turning it on with tinnitus disabled in every memory goes ahead without a prompt.
        /// Turning it on with tinnitus enabled somewhere shows the prompt, and declining it cancels
        /// the change.
        /// </summary>
        private bool ShouldCancelPositionChanged(FittingSide side, bool newPosition, int? presetIndex)
        {
            if (!newPosition)
            {
                return false;
            }

            if (!_promptForAutoSleepTinnitusConflict.IsTinnitusEnabledInAnyMemory())
            {
                return false;
            }

            return !_promptForAutoSleepTinnitusConflict.ShowPromptToAcceptAutoSleepEnable();
        }

        /// <summary>
        /// Builds the toggle view model for one instrument. SideHelper decides from the current
        /// fitting side whether this instrument's side counts as current.
        /// </summary>
        public MonauralStatusAdjustmentViewModel<bool> GetAdjustment(IFittingInstrument fi, FittingSide currentSide, IEventTransactionManager eventTransactionManager)
        {
            return new MonauralStatusAdjustmentViewModel<bool>(fi.Side, GetAdjustment(fi.VirtualHearingAid), _orderedPositions, eventTransactionManager)
            {
                IsSideCurrent = new SideHelper(currentSide).IsSideIncluded(fi.Side.ToFittingSide()),
                AdjustmentName = "AutoSleep",
                ToolTip = UITranslator.GetString(ProFitStringKeys.AutoSleepDescription),
                CancelPositionChangeFunc = ShouldCancelPositionChanged,
                UndoText = UITranslator.GetString(ProFitStringKeys.AutoSleep),
                SessionNotesAdjustment = SessionNotesAdjustment.AutoSleep
            };
        }
    }
}

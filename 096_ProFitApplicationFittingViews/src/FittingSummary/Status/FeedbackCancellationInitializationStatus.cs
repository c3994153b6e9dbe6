/*
 * Supplies the fitting summary line for feedback canceller initialization: a translated name, a
 * command that navigates to the feedback canceller page, a three-way status text, and a support
 * check. The status is read from the feedback cancellation component of the instrument's virtual
 * hearing aid. The support check decides whether the other calls apply.
 */
namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using System.Windows.Input;
    using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using PRINOZO.Common.Extensions.System;
    using ProFitStringEnums;

    internal class FeedbackCancellationInitializationStatus :
        IFeatureStatus<FeedbackCancellerInitializationState>, IFeatureStatus<FeedbackCancellerInitializationState, IVirtualHearingAid>
    {
        public string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.NM_CM_FEEDBACK_CANCELLER);
        }

        public ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            return parentViewModel.GetNavigationCommand(commands => commands.NavigateToFeedbackCanceller);
        }

        public string GetStatus(IFittingInstrument fi)
        {
            // The component is used without a null check, so GetStatus expects an instrument that
            // passed IsSupportedBy.
            var state = fi.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>().FeedbackCancellerInitializationState;
            // Only Initialized and Capturing have their own text; every other state value falls
            // through to the not-initialized text.
            return (state == FeedbackCancellerInitializationState.Initialized)
                ? UITranslator.GetString(ProFitStringKeys.NM_CM_INITIALIZED)
                : (state == FeedbackCancellerInitializationState.Capturing)
                    ? UITranslator.GetString(ProFitStringKeys.NM_CM_INITIALIZING)
                    : UITranslator.GetString(ProFitStringKeys.NM_CM_NOT_INITIALIZED);
        }

        public bool IsSupportedBy(IVirtualHearingAid vha)
        {
            // Both the global flag and a feedback cancellation component must be present; a null
            // hearing aid gives false through the null-conditional.
            return BirthDateManager.IsFBCInitializationSupported &&
                vha?.GetComponent<IFeedbackCancellationFeature>() != null;
        }
    }
}

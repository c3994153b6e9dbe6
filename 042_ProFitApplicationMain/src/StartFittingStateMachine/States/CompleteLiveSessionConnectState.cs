/*
 * Finishes a live session connect by turning the selected session's creation time into local time
 * and logging and tracking it. It then checks whether every device's feedback canceller
 * initialized and shows the completion message with both values before moving to
 * RestoreCursorState.
 */
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.OfficeSystem;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class CompleteLiveSessionConnectState : StartFittingStateBase
{
    public CompleteLiveSessionConnectState(IStartFittingStateMachine stateMachine) : base(stateMachine)
    {
    }

    public override Task<StartFittingStateBase?> EnterAsync()
    {
        // SelectedSession must be set and must be an IOfficeSystemBaseItem here, or the cast
        // throws.
        var connectTime = ((IOfficeSystemBaseItem)StateMachine.SelectedSession!).CreateDateUtc.ToLocalTime();
        CommUI.LogAndDataTrackSessionConnectValues(connectTime);

        var feedbackCancellerAllInitializedSuccessfully = true;
        foreach (var deviceModel in StateMachine.ActiveDeviceModels)
        {
            var feedbackCancellerComponent = deviceModel.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>();
            // Devices with no virtual hearing aid or no feedback-cancellation feature count as
            // fine. Any other state than InitializationSuccessful clears the flag and ends the
            // loop early.
            if ((feedbackCancellerComponent is not null) && (feedbackCancellerComponent.FeedbackCancellerInitializationState != FeedbackCancellerInitializationState.InitializationSuccessful))
            {
                feedbackCancellerAllInitializedSuccessfully = false;
                break;
            }
        }
        CommUI.DisplaySessionConnectCompletionMsg(connectTime, feedbackCancellerAllInitializedSuccessfully);
        return Task.FromResult<StartFittingStateBase?>(StateMachine.StateFactory.CreateStartFittingState<RestoreCursorState>());
    }
}

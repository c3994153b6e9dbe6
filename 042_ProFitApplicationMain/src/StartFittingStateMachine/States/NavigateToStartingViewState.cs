/*
 * Opens the view a fitting starts in and picks the final state. The fitting type chooses the view,
 * and a remote fitting first marks its cloud session active. Dialog views are navigated on the UI
 * dispatcher without checking the result. Other views start the session's fitting, navigate
 * directly and cancel if navigation fails. Live fittings then finish in
 * CompleteLiveSessionConnectState, and all other types go to RestoreCursorState.
 */
using ProFit.Application.MVC;
using ProFit.Application.MVC.ModelHelpers;
using ProFit.Framework.Communications;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class NavigateToStartingViewState : StartFittingStateBase
{
    public NavigateToStartingViewState(IStartFittingStateMachine stateMachine) : base(stateMachine)
    {
    }

    public override async Task<StartFittingStateBase?> EnterAsync()
    {
        FittingViewType targetViewType;

        switch (StateMachine.FittingType)
        {
            case FittingType.ContinueSession:
                targetViewType = FittingViewType.CustomVoice;
                break;

            case FittingType.ChargerVerify:
                targetViewType = FittingViewType.ChargerVerify;
                break;
            case FittingType.CustomVoice:
                targetViewType = FittingViewType.FriendlyUSB;
                break;
            case FittingType.DeviceUpdate:
            case FittingType.LiveFitting:
            case FittingType.RemoteFitting:
                targetViewType = FittingViewType.Patient;
                break;
            default:
                // Any other type, Reset included, is not handled here and throws.
                throw new ArgumentOutOfRangeException($"Unexpected fitting type: {StateMachine.FittingType}");
        }

        if (StateMachine.FittingType == FittingType.RemoteFitting)
        {
            AppController.Instance.CloudRemoteSessionManager.SetActiveRemoteSessionStatus();
        }

        if (targetViewType.IsDialog())
        {
            // BeginInvoke only queues the navigation, so its result is never checked. The state
            // waits a fixed 2000 ms before moving on.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() => AppController.Instance.NavigateToFitting(targetViewType));
            await Task.Delay(2000).ConfigureAwait(false);
        }
        else
        {
            // StartFitting is called before navigation. A failed navigation returns
            // CancelFittingState without enabling RID change processing.
            AppController.Instance.SessionController.StartFitting();
            if (NavigationResult.Succeeded != AppController.Instance.NavigateToFitting(targetViewType))
            {
                return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
            }

            // The cast throws unless FittingController is set and is a ProFitFittingController.
            var fittingController = (ProFitFittingController)ProFitController.Instance.SessionController.FittingController!;                
            fittingController.RIDChangeManager.EnableRIDChangeProcessing(true);
        }

        if (StateMachine.FittingType == FittingType.LiveFitting)
        {                
            return StateMachine.StateFactory.CreateStartFittingState<CompleteLiveSessionConnectState>();
        }

        return StateMachine.StateFactory.CreateStartFittingState<RestoreCursorState>();            
    }   
}

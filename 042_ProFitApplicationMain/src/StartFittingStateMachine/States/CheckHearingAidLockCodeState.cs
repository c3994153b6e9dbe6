/*
 * Decides whether hearing aid lock codes must be entered before fitting, then picks the next
 * start-fitting state by fitting type. A device is collected when its lock code is defined,
 * non-empty and different from the user's preferred code. If any side is collected, a dialog asks
 * for entry and returns a fitting type, or null to cancel. Choosing NewFit when it differs from
 * the current type updates the type and jumps to PrepareForLiveSessionState. Otherwise routing
 * uses the unchanged fitting type.
 */
using System;
using System.Threading.Tasks;
using ProFit.Application.MVC;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;


namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    public class CheckHearingAidLockCodeState : StartFittingStateBase
    {
        /// <summary>
        /// Used to change the state machine's fitting type when the lock code dialog returns
        /// NewFit.
        /// </summary>
        private readonly IFittingTypeAccess fittingTypeAccess;

        public CheckHearingAidLockCodeState(IStartFittingStateMachine stateMachine, IFittingTypeAccess fittingTypeAccess)
            : base(stateMachine)
        {
            this.fittingTypeAccess = fittingTypeAccess;
        }

        public override Task<StartFittingStateBase> EnterAsync()
        {
            var ignoreLockCodeStr = AppConfigSettings.GetAppSettingFromAnywhere("IgnoreLockCode");
            // The check runs when the setting is missing, empty or "false" in any letter case. Any
            // other value, such as "true", skips it and goes straight to routing.
            if (string.IsNullOrEmpty(ignoreLockCodeStr) || ignoreLockCodeStr.ToLowerInvariant() == "false")
            {
                var lockCodes = new Pair<string>();
                var preferredLockCode = new GeneralTabUserPreferencesFacade().HearingAidLockCode;

                foreach (var deviceModel in this.StateMachine.ActiveDeviceModels)
                {
                    if (!deviceModel.IsHearingAidLockCodeDefined)
                    {
                        continue;
                    }

                    var lockCode = deviceModel.HearingAidLockCode;
                    // Case-sensitive comparison under the invariant culture; a code equal to the
                    // preferred one needs no entry.
                    if (!string.IsNullOrEmpty(lockCode) && !string.Equals(lockCode, preferredLockCode, StringComparison.InvariantCulture))
                    {
                        lockCodes[deviceModel.Side] = lockCode;
                    }
                }

                // SupportedSide stays None when no code was stored, and then no dialog is shown.
                if (lockCodes.SupportedSide != FittingSide.None)
                {
                    // The dialog is invoked through the application dispatcher so it is created on
                    // the UI thread.
                    var selectedFittingType = System.Windows.Application.Current.Dispatcher.Invoke(
                        () => AppController.Instance.GeneralDialogService.ShowHearingAidLockCodeEntry(this.StateMachine.FittingType, lockCodes));

                    // A null result means the user cancelled, which ends the fitting.
                    if (!selectedFittingType.HasValue)
                    {
                        return Task.FromResult((StartFittingStateBase)new CancelFittingState(this.StateMachine));
                    }

                    // Any other returned type falls through to the routing below.
                    if (selectedFittingType != this.StateMachine.FittingType && selectedFittingType == FittingType.NewFit)
                    {
                        this.fittingTypeAccess.UpdateFittingType(selectedFittingType.Value);
                        return Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<PrepareForLiveSessionState>());
                    }
                }
            }

            // Device updates go straight to PrepareForLiveSessionState; session connect and swap
            // fit skip the test-mode check.
            if (this.StateMachine.FittingType.IsDeviceUpdate())
            {
                return Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<PrepareForLiveSessionState>());
            }

            if (this.StateMachine.FittingType == FittingType.SessionConnect || this.StateMachine.FittingType == FittingType.SwapFit)
            {
                return Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<CheckFittingTimeState>());
            }

            return Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<CheckIsHearingAidInTestModeState>());
        }
    }
}

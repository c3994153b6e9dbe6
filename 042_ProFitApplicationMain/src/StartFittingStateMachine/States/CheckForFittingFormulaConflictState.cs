using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// Checks for a fitting formula conflict between the hearing aid and the chosen fitting in applicable fitting sides.
    /// </summary>
    /// <seealso cref="ProFit.Application.Main.StartFittingStateMachine.States.StartFittingStateBase" />
    public class CheckForFittingFormulaConflictState : StartFittingStateBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckForFittingFormulaConflictState"/> class.
        /// </summary>
        /// <param name="stateMachine">An object conforming to IStartFittingStateMachine</param>
        public CheckForFittingFormulaConflictState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <summary>
        /// Enters the state and begins execution of the specific state.
        /// </summary>
        public override Task<StartFittingStateBase> EnterAsync()
        {
            // Returns the sides whose conflict handling timed out; any such side needs the revert
            // components screen.
            var timedOutSides = CommUI.PreprocessFittingFormulaConflict(StateMachine.FittingSide);

            if (timedOutSides != FittingSide.None)
            {
                // The navigation runs on the UI thread; if it does not succeed, the fitting is
                // cancelled.
                if (NavigationResult.Succeeded != System.Windows.Application.Current.Dispatcher.Invoke(() => AppController.Instance.NavigateToFitting(FittingViewType.Component_RevertComponents)))
                {
                    return Task.FromResult<StartFittingStateBase>(new CancelFittingState(StateMachine));
                }
            }

            // Wireless aids go on to the audiogram check, while wired aids get their wired
            // properties set instead.
            if (IsEitherAidWireless())
            {
                return Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<CheckForInvalidAudiogramState>());
            }

            return Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<SetWiredPropertiesState>());
        }
    }
}

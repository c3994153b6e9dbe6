using System.Threading.Tasks;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data;
using System.Linq;
using System.Windows;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using System;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// Represents the state where the best fit is selected.
    /// </summary>
    public class ApplyBestFitState : StartFittingStateBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stateMachine">The hosting state machine.</param>
        public ApplyBestFitState(IStartFittingStateMachine stateMachine) : base(stateMachine)
        {
        }

        /// <inheritdoc/>
        public async override Task<StartFittingStateBase?> EnterAsync()
        {
            // The empty Guid is used only when both sides are fit, so both sides share one
            // identifier; single-sided fits pass null.
            var binauralGuidForInitialFit = StateMachine.FittingSide == FittingSide.Binaural
                ? default(Guid) : (Guid?)null;

            foreach (var side in StateMachine.FittingSide.GetSingleSideIterator())
            {
                var dm = StateMachine.ActiveDeviceModels[side];
                var configuration = dm.VirtualHearingAid.HearingAidConfiguration;
                // A missing fitting configuration feature counts as best fit not yet applied.
                var isBestFitApplied = dm.VirtualHearingAid
                        .GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>()?.IsChangedByBestFitPro
                    ?? false;

                // get applied best fit based on the side
                var appliedBestFit = side == FittingSide.Left
                    ? StateMachine.Flags.Contains(StartFittingStateSignals.ApplyBestFitLeft)
                    : StateMachine.Flags.Contains(StartFittingStateSignals.ApplyBestFitRight);

                var isNewSessionFitting =
                    StateMachine.FittingType == FittingType.NewSession ||
                    StateMachine.FittingType == FittingType.Simulation ||
                    StateMachine.ContinuationFromFittingType == FittingType.Simulation;

                // use flag for new session or simulation, use fitting progress otherwise to determine if this flow needs to be executed
                if ((isNewSessionFitting ? appliedBestFit : StateMachine.StartFittingAids[side].FittingProgress == FittingProgress.NotStarted | appliedBestFit)
                    && configuration.CrosDeviceType != CrosDeviceType.NONE
                    && !isBestFitApplied)
                {
                    CommUI.ApplyInitialBestFit(side, !isNewSessionFitting, binauralGuidForInitialFit);

                    // The flag for this side is cleared once applied, so a later pass does not
                    // apply best fit again on this side.
                    if (side == FittingSide.Left)
                    {
                        StateMachine.Flags.Remove(StartFittingStateSignals.ApplyBestFitLeft);
                    }
                    else
                    {
                        StateMachine.Flags.Remove(StartFittingStateSignals.ApplyBestFitRight);
                    }
                }

                // Initialize Feedback Canceller if its not a Remake fitting
                if (StateMachine.FittingType != FittingType.Remake)
                {
                    // Feedback Cancler must be initialized after best fit has been applied
                    var taskInitializeFeedbackCanceller = new TaskInitializeFeedbackCanceller(dm.Side);
                    // Awaited inside the side loop, so initialization finishes on one side before
                    // the next side starts.
                    await dm.CommunicationsManager.TaskRunner.ExecuteTaskAsync(taskInitializeFeedbackCanceller);
                }
            }

            return StateMachine.StateFactory.CreateStartFittingState<SettingsConflictResolutionState>();
        }
    }
}

/*
 * Decides, on entering this start-fitting state, whether the devices carry a fitting time newer
 * than the client's latest relevant session, and routes the state machine from that. A config
 * flag, a continuation fitting, or devices whose fitting has not started all bypass the check. For
 * virtual fittings the comparison date is the first non-draft session that is legacy or not
 * simulated. For an applied session that date is used only when the applied session is itself the
 * first non-simulated or legacy one. If a device's fitting time is later, the user is prompted:
 * cancelling leads to CancelFittingState, and every other path leads to
 * PrepareForLiveSessionState.
 */
using System;
using System.Linq;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.OfficeSystem;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// Checks for newer fitting times than the current session.
    /// </summary>
    /// <seealso cref="ProFit.Application.Main.StartFittingStateMachine.States.StartFittingStateBase" />
    public class CheckFittingTimeState : StartFittingStateBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckFittingTimeState" /> class.
        /// </summary>
        /// <param name="stateMachine">An objected conforming to IStartFittingStateMachine.</param>
        public CheckFittingTimeState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <summary>
        /// Enters the state and begins execution of the specific state.
        /// </summary>
        public override System.Threading.Tasks.Task<StartFittingStateBase> EnterAsync()
        {
            if (AppConfigSettings.GetAppSettingBool("DisableFittingTimeCheck") == true)
            {
                Log.Info(nameof(CheckFittingTimeState), "Skipping check due to config.");

                // Every return hands back an already-completed task, because the state does no
                // asynchronous work.
                return System.Threading.Tasks.Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<PrepareForLiveSessionState>());
            }

            if (StateMachine.ContinuationFromFittingType.HasValue)
            {
                Log.Info(nameof(CheckFittingTimeState), "Skipping check during continuation fitting.");

                return System.Threading.Tasks.Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<PrepareForLiveSessionState>());
            }

            // All returns true for an empty set of active device models, so having no devices also
            // skips the check; a single started device is enough to continue.
            if (StateMachine.ActiveDeviceModels.All((IDeviceModel d) => d.FittingConfiguration.FittingProgress == FittingProgress.NotStarted))
            {
                Log.Info(nameof(CheckFittingTimeState), "Skipping check due to fitting progress.");

                return System.Threading.Tasks.Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<PrepareForLiveSessionState>());
            }

            // Stays null for every fitting type other than VirtualFitting, VirtualFittingPlus and
            // ApplySession. In that case the comparison block below does nothing and the state
            // moves on to PrepareForLiveSessionState.
            DateTime? compareToSessionCreateDateUtc = null;
            bool isBasicOrDemoFitting = false;

            if (StateMachine.FittingType == FittingType.VirtualFitting || StateMachine.FittingType == FittingType.VirtualFittingPlus)
            {
                compareToSessionCreateDateUtc = GetComparisonSessionDateTimeUtc();
                // This flag is passed to the prompt and later decides whether the prompt's save
                // model is kept. ApplySession leaves it false, so an applied session never stores
                // that model.
                isBasicOrDemoFitting = true;
                Log.Info(nameof(CheckFittingTimeState), FormattableString.Invariant($"Most recent patient-connected session: {compareToSessionCreateDateUtc:O}"));
            }
            else if(StateMachine.FittingType == FittingType.ApplySession)
            {
                DateTime applyingSessionCreateDateUtc = StateMachine.SelectedSession.CreateDateUtc;
                Log.Info(nameof(CheckFittingTimeState), FormattableString.Invariant($"Applying session: {applyingSessionCreateDateUtc:O}"));

                // The match is made against a lookup that includes drafts, while the comparison
                // date excludes them. Example: applying an older session whose date differs from
                // the first non-simulated or legacy session leaves the comparison date null and
                // skips the check.
                if (applyingSessionCreateDateUtc == GetMostRecentNonSimulatedSessionDateTimeUtc())
                {
                    compareToSessionCreateDateUtc = GetComparisonSessionDateTimeUtc();
                    Log.Info(nameof(CheckFittingTimeState), FormattableString.Invariant($"Session is most recent (non-simulated) session ({compareToSessionCreateDateUtc:O})."));
                }
            }

            if (compareToSessionCreateDateUtc.HasValue)
            {
                Log.Info(nameof(CheckFittingTimeState), FormattableString.Invariant($"Compare to: {compareToSessionCreateDateUtc:O}"));

                StateMachine.ActiveDeviceModels.ForEach(d => Log.Info(nameof(CheckFittingTimeState), FormattableString.Invariant($"{d.Side}: {d.FittingConfiguration.FittingTime}")));

                // A lifted comparison against the nullable date, which has a value here. Example:
                // a session created at 10:00 UTC and a device fitting time of 10:05 makes this
                // true and raises the prompt.
                if (StateMachine.ActiveDeviceModels.Any(d => d.FittingConfiguration.FittingTime > compareToSessionCreateDateUtc))
                {
                    // The prompt returns a nullable bool. Null cancels the fitting, and true
                    // during a virtual fitting stores the out save model on the state machine. Any
                    // other outcome falls through to PrepareForLiveSessionState without using that
                    // model.
                    var resolveNewerFittingTime = AppController.Instance.GeneralDialogService.PromptToResolveNewerFittingTime(StateMachine.ActiveDeviceModels, isBasicOrDemoFitting, out SessionSaveModel initialSessionSaveModel);

                    if (resolveNewerFittingTime == null)
                    {
                        // If the user chose to cancel the dialog.
                        return System.Threading.Tasks.Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>());
                    }

                    if (resolveNewerFittingTime == true && isBasicOrDemoFitting == true)
                    {
                        // If the user chose to create a new session, assign any data that needs to be applied to
                        // the session to be created.
                        StateMachine.InitialSessionSaveModel = initialSessionSaveModel;
                    }
                }
            }

            return System.Threading.Tasks.Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<PrepareForLiveSessionState>());
        }

        /// <summary>
        /// Gets the date in UTC of the most recent patient-connected session (excluding sessions during continuation flows).
        /// </summary>
        /// <returns>Date/Time</returns>
        private DateTime? GetComparisonSessionDateTimeUtc()
        {
            // The first entry in FittingSessions that is legacy or not simulated, and is not a
            // draft, is taken as the most recent patient-connected session.
            var mostRecentPatientConnectedSession = OfficeSystemRoot.Instance.CurrentClient.FittingSessions.FirstOrDefault(
                s =>
                    (s.IsLegacy || !s.IsSimulation) &&
                    !s.IsDraft);

            DateTime? mostRecentPatientConnectedSessionCreateDateUtc = mostRecentPatientConnectedSession?.CreateDateUtc;

            // A MinValue creation date is treated like a missing session, so the caller gets null
            // and skips the comparison.
            if (mostRecentPatientConnectedSessionCreateDateUtc == DateTime.MinValue)
            {
                mostRecentPatientConnectedSessionCreateDateUtc = null;
            }

            return mostRecentPatientConnectedSessionCreateDateUtc;
        }

        /// <summary>
        /// Gets the date in UTC of the most recent non-simulated session.
        /// </summary>
        /// <returns>Date/Time</returns>
        private DateTime GetMostRecentNonSimulatedSessionDateTimeUtc()
        {
            // DateTime.MinValue is returned when no non-simulated or legacy session exists.
            var mostRecentNonSimulatedSession = OfficeSystemRoot.Instance.CurrentClient.FittingSessions.FirstOrDefault(
                s =>
                    s.IsLegacy || !s.IsSimulation);

            // Unlike the comparison lookup, drafts count here. With the MinValue fallback, an
            // applied session only matches when no sessions qualify if its own date is also
            // MinValue.
            return mostRecentNonSimulatedSession?.CreateDateUtc ?? DateTime.MinValue;
        }
    }
}

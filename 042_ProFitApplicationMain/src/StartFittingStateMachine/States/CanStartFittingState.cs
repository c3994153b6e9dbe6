/*
 * Decides whether a fitting can start by waiting until every aid on the fitting side reports it
 * has been read, has failed or has been removed, then picks the next start-fitting state. Local
 * and remote non-live fittings use separate waits, and both get their updates from device-model
 * read events. The local wait keeps a modal reading dialog open while events and a timeout timer
 * re-check aid states under a lock. The remote wait awaits a completion source that the handlers
 * or a stopped state machine complete. On failure it either restarts the fitting with sides
 * swapped through a scheduled continuation or cancels.
 */
namespace ProFit.Application.Main.StartFittingStateMachine.States
{
   using System;
   using System.Linq;
   using System.Runtime.CompilerServices;
   using System.Threading;
   using System.Threading.Tasks;
   using PRINOZO.Common.ComponentFramework.Data;
   using PRINOZO.Common.Logging;
   using PRINOZO.FCP.Programmers;
   using PRINOZO.FCP.Programmers.Connection;
   using ProFit.Application.Main;
   using ProFit.Framework.Communications;
   using ProFit.Framework.Communications.Interfaces;
   using ProFit.Framework.Communications.StateMachines.DeviceStatus;
   using ProFit.Framework.Components;
   using ProFit.OfficeSystem;
   using Nito.AsyncEx;

   /// <summary>
   /// State in the start-fitting state machine that reads the connected aids and routes to the next
   /// state based on the outcome and the fitting type.
   /// </summary>
   public class CanStartFittingState : StartFittingStateBase
   {
      private readonly IStartFittingAidsAccess _startFittingAidsAccess;
      /// <summary>
      /// Used to narrow the fitting side when aids drop out during the read.
      /// </summary>
      private readonly IFittingSideAccess _fittingSideAccess;
      /// <summary>
      /// Runs the restarted fitting after this state machine has moved to its final state.
      /// </summary>
      private readonly IStateMachineContinuationScheduler _continuationScheduler;
      /// <summary>
      /// Upper bound for the local read wait, enforced through the timer passed to the reading
      /// dialog.
      /// </summary>
      private readonly TimeSpan _timeoutDuration;

      /// <summary>
      /// Kept in a field so OnStateMachineStopped can complete a pending remote wait with false.
      /// </summary>
      private TaskCompletionSource<bool> _remoteFittingCompletionSource;
      /// <summary>
      /// Held in fields so the same delegate instances that were attached can be detached in the
      /// finally block.
      /// </summary>
      private EventHandler _canStartRemoteFittingErrorHandler;
      private EventHandler _canStartRemoteFittingStatusUpdatedHandler;

      public CanStartFittingState(
         IStartFittingStateMachine stateMachine,
         IStartFittingAidsAccess startFittingAidsAccess,
         IFittingSideAccess fittingSideAccess,
         IStateMachineContinuationScheduler continuationScheduler,
         int? timeoutSeconds = null)
         : base(stateMachine)
      {
         this._startFittingAidsAccess = startFittingAidsAccess;
         this._fittingSideAccess = fittingSideAccess;
         this._continuationScheduler = continuationScheduler;

         // Without an explicit value, the base of 40 seconds is extended for slower programmer
         // types.
         if (timeoutSeconds == null)
         {
            timeoutSeconds = 40;
            if (stateMachine.CommunicationsManager.ProgrammerModel.ProgrammerInformation.ProgrammerType == ProgrammerType.ZenvaTec)
            {
               // Counts active aids whose Bluetooth device reports no existing bond.
               var bondedAidCount = this.StateMachine.ActiveDeviceModels.Select(
                  deviceModel => deviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().LiveDeviceIdentity.ProgrammableDevice as IBleProgrammableDevice)
                  .Count(programmableDevice => !programmableDevice.BondExists);
               // Adds 30 seconds per such aid plus 15; for example two such aids give 40 + 60 + 15
               // = 115 seconds, and none gives 55.
               timeoutSeconds += (30 * bondedAidCount) + 15;
            }
            else if (stateMachine.CommunicationsManager.ProgrammerModel.ProgrammerInformation.ProgrammerType
               == ProgrammerType.WindowsBluetooth)
            {
               // Tested at 60 seconds on emulated PC hardware.
               timeoutSeconds += 20;
            }
         }

         // WindowsBluetooth ends at 60 seconds and any other programmer type keeps 40.
         this._timeoutDuration = TimeSpan.FromSeconds((double)timeoutSeconds);
      }

      /// <summary>
      /// Runs the read wait for the fitting type, then returns the next state: a type-specific
      /// state on success, a restart with swapped sides when an aid is in InitializationFailed, and
      /// cancel otherwise.
      /// </summary>
      public override async Task<StartFittingStateBase> EnterAsync()
      {
         bool canStartProfit;
         // Remote non-live work sessions use event-driven reads through
         // ReadInstrumentForRemoteFitting. All other types use the local path with its wait
         // dialog.
         if (this.StateMachine.FittingType == FittingType.RemoteNonLiveWorkSession)
         {
            canStartProfit = await this.CanStartRemoteFittingAsync();
         }
         else
         {
            canStartProfit = await this.CanStartFittingAsync();
         }
         // If ReadAid completes successfully, enter live fittings on the connected aids
         if (canStartProfit)
         {
            // Only aids not already in live fitting are entered, so an aid that is already live is
            // not entered twice.
            await Task.WhenAll(this.StateMachine.ActiveDeviceModels.Where(dm => !dm.IsInLiveFitting).Select(dm => dm.EnterLiveFittingAsync())).ConfigureAwait(false);

            this.CommUI.OnLiveFittingStarted(this.StateMachine.FittingSide);

            // If out-of-range parameters are found, the fitting is cancelled even though the read
            // succeeded.
            if (await this.CheckOutOfRangeParametersAndShowErrorMessageIfRequired(false)) return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();

            // On-premise and remote live sessions each have their own follow-up state. Every other
            // fitting type goes on to the lock-code check.
            switch (this.StateMachine.FittingType)
            {
               case FittingType.OnPremiseLiveSession:
                  return this.StateMachine.StateFactory.CreateStartFittingState<CheckIsSessionConnectOrSwapFitState>();
               case FittingType.RemoteLiveSession:
                  return this.StateMachine.StateFactory.CreateStartFittingState<PrepareForLiveSessionState>();
               default:
                  return this.StateMachine.StateFactory.CreateStartFittingState<CheckHearingAidLockCodeState>();
            }
         }

         // If any aid failed initialization, restart the fitting with the sides swapped.
         var deviceInError = this.StateMachine.ActiveDeviceModels.Any(f => f.HearingAidInitializationState == HearingAidInitializationState.InitializationFailed);
         if (deviceInError)
         {
            this.Log.Info(nameof(CanStartFittingState), "Restarting fitting (swapping sides).");
            return await this.RestartFittingAndSwapSides();
         }
         else
         {
            return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
         }
      }

      /// <summary>
      /// Leaves live fitting on every active aid and waits for each device state machine to finish.
      /// It then schedules a new fitting with the aids in swapped positions and ends this machine
      /// at RestoreCursorState.
      /// </summary>
      private async Task<StartFittingStateBase> RestartFittingAndSwapSides()
      {
         // Exit and wait must complete before the new fitting is scheduled, so the new run does
         // not find aids still in live fitting.
         await Task.WhenAll(
           this.StateMachine.ActiveDeviceModels.Select(dm => dm.ExitLiveFittingAsync())).ConfigureAwait(false);
         // Wait for fit side state machines to reach the Finished states.
         CommunicationsManager.ProgrammerStateMachine.DeviceStateMachines.ForEach(sm => sm?.WaitForFinished());

         // Captured into locals so the scheduled continuation uses the values read now, not
         // whatever the state machine holds when the continuation runs.
         FittingType originType = this.StateMachine.FittingType;
         FittingType? continuationType = this.StateMachine.ContinuationFromFittingType;
         // Builds the pair from the current Right aid followed by the Left aid, which swaps their
         // positions for the restarted fitting.
         IReadOnlyPair<IStartFittingAid> startFittingAids = new Pair<IStartFittingAid>(this.StateMachine.StartFittingAids.Right, this.StateMachine.StartFittingAids.Left);
         IOfficeSystemFittingSession selectedSession = this.StateMachine.SelectedSession;

         this._continuationScheduler.ScheduleContinuation(() => CommUI.StartNewFitting(originType, startFittingAids, selectedSession, continuationType));

         return this.StateMachine.StateFactory.CreateStartFittingState<RestoreCursorState>();
      }

      /// <summary>
      /// Returns true once every aid on the fitting side has completed or been removed. Removed
      /// aids are dropped from the fitting side, which is persisted before returning. Returns false
      /// if any aid failed or the timeout ran out first.
      /// </summary>
      private async Task<bool> CanStartFittingAsync()
      {
         this.Log.Info(nameof(CanStartFittingState), FormattableString.Invariant($"Checking if can start fitting for {this.StateMachine.FittingSide}."));

         // fittingSide shrinks as aids are removed. sideWaitingFor shrinks as aids reach a final
         // state. sideNotReadyForFit collects aids that failed. The local function below and its
         // callers all update these values.
         FittingSide fittingSide = this.StateMachine.FittingSide;
         FittingSide sideWaitingFor = fittingSide;
         FittingSide sideNotReadyForFit = FittingSide.None;
         // The check runs from the initial call, from device events and from the timer callback,
         // which may run on other threads, so its shared updates are serialized on this lock.
         object checkAidsLock = new object();

         // Checks the aids still being waited for and reports whether all of them are ready to be fit.
         bool CheckAidStatesAndSetContinuationResults()
         {
            lock (checkAidsLock)
            {
               FittingSide sideReadyToBeFit = FittingSide.None;
               // Only sides still being waited for are inspected, so an aid already settled is not
               // logged or counted again.
               foreach (FittingSide side in sideWaitingFor.GetSingleSideIterator())
               {
                  IDeviceModel currentDeviceModel = this.StateMachine.ActiveDeviceModels[side];

                  // An aid in a final state, whether completed, failed or removed, counts as no
                  // longer awaited. Failures and removals are also recorded in their own sets.
                  if (AidIsReadyToBeFit(currentDeviceModel))
                  {
                     sideReadyToBeFit = sideReadyToBeFit.AddSide(side);
                     this.Log.Info(nameof(CanStartFittingState), FormattableString.Invariant($"{side}: {currentDeviceModel.LoggingIdentity} is ready to be fit"));
                  }
                  if (AidHasInitializationError(currentDeviceModel))
                  {
                     sideReadyToBeFit = sideReadyToBeFit.AddSide(side);
                     sideNotReadyForFit = sideNotReadyForFit.AddSide(side);
                     this.Log.Info(nameof(CanStartFittingState), FormattableString.Invariant($"{side}: {currentDeviceModel.LoggingIdentity} is not ready to be fit: {currentDeviceModel.HearingAidInitializationState}"));
                  }
                  if (AidHasBeenRemoved(currentDeviceModel))
                  {
                     sideReadyToBeFit = sideReadyToBeFit.AddSide(side);
                     fittingSide = fittingSide.RemoveSide(side);
                     this.Log.Info(nameof(CanStartFittingState), FormattableString.Invariant($"{currentDeviceModel.Side}: {currentDeviceModel.LoggingIdentity} is removed"));
                  }
               }

               // Example: waiting for both sides, the left aid completes and the right aid fails.
               // Then sideReadyToBeFit is both sides and sideNotReadyForFit is Right.
               // sideWaitingFor becomes None, the dialog is hidden and the result is false.
               sideWaitingFor = sideWaitingFor.RemoveSide(sideReadyToBeFit);

               if (sideWaitingFor != FittingSide.None) this.Log.Info(nameof(CanStartFittingState), FormattableString.Invariant($"Side(s) waiting for: {sideWaitingFor}"));
               if (sideNotReadyForFit != FittingSide.None) this.Log.Info(nameof(CanStartFittingState), FormattableString.Invariant($"Side(s) with errors: {sideNotReadyForFit}"));

               if (sideWaitingFor == FittingSide.None)
               {
                  this.CommUI.HideWaitDialog(WaitDialogType.ReadingAid);
                  // Hiding the dialog once nothing is awaited lets ShowWaitDialog return below.
                  // The result is true only if no aid failed.
                  return sideNotReadyForFit == FittingSide.None;
               }
               return false;
            }
         }

         // If all aids are already settled, no read is started. The method falls through to the
         // fitting-side update and returns true; a settled state with failures is not caught by
         // this check.
         if (!CheckAidStatesAndSetContinuationResults())
         {
            var wirelessCommManager = this.StateMachine.CommunicationsManager as IWirelessCommunicationsManager;
            if (wirelessCommManager != null)
            {
               // The countdown is sized by the number of start-fitting aids and is handed to each
               // wireless read.
               var countdownEvent = new AsyncCountdownEvent(this.StateMachine.StartFittingAids.Count());
               // A read is started for each single side in the current fitting side.
               foreach (var dormerex2Side in fittingSide.GetSingleDormerex2SideIterator())
               {
                  wirelessCommManager.ReadWirelessInstrument(dormerex2Side, countdownEvent);
               }
            }
            else
            {
               var wiredCommManager = this.StateMachine.CommunicationsManager as IWiredCommunicationsManager;
               if (wiredCommManager != null)
               {
                  foreach (var dormerex2Side in fittingSide.GetSingleDormerex2SideIterator())
                  {
                     wiredCommManager.ReadWiredInstrument(dormerex2Side);
                  }
               }
               else
               {
                  // Only wireless and wired managers are supported. Any other implementation ends
                  // the fitting start with an exception.
                  throw new InvalidOperationException("Unknown communications manager implementation. Cannot read discovered aid.");
               }
            }

            // Readaid updates this event after each aid is checked
            void StartFitCompleted(object sender, EventArgs args)
            {
               CheckAidStatesAndSetContinuationResults();
            }

            // On timeout the states are checked once more. If aids are still awaited or failed,
            // the dialog is closed anyway so the wait ends with what is known.
            var timerCallback = new TimerCallback(o =>
            {
               this.Log.LogMessage(nameof(CanStartFittingState), LogLevel.Warning, "CanStartFitting has timed out. Checking device state:");
               if (!CheckAidStatesAndSetContinuationResults())
               {
                  this.CommUI.HideWaitDialog(WaitDialogType.ReadingAid);
               }
            });
            try
            {
               // Both read errors and progress updates trigger a re-check, because either can move
               // an aid into a final state.
               this.StateMachine.ActiveDeviceModels.ForEach(deviceModel =>
               {
                  deviceModel.HearingAidReadError += StartFitCompleted;
                  deviceModel.HearingAidReadProgressUpdate += StartFitCompleted;
               });

               // The timer lives only while ShowWaitDialog is called inside the using block, so it
               // is disposed once that call returns.
               using (var timer = new ConnectTimer(this.CommUI, timerCallback, this._timeoutDuration))
               {
                  this.CommUI.ShowWaitDialog(WaitDialogType.ReadingAid, true);
               }

               // Once the dialog closes, the sides still awaited take priority. If none are
               // awaited, the failed sides are reported instead.
               FittingSide sideWaiting = sideWaitingFor == FittingSide.None ? sideNotReadyForFit : sideWaitingFor;
               if (sideWaiting != FittingSide.None)
               {
                  // The terminating error is shown only if at least one affected aid has not
                  // already told the user about its failure, which avoids repeating the message.
                  if (this.StateMachine.ActiveDeviceModels.ViewFrom(sideWaiting).Any(x => !x.HasUserBeenNotifiedOfFailedInitializationState))
                  {
                     StartFittingStateUtilities.DisplayTerminatingFittingDueToIncompleteReadError(this, sideWaiting);
                  }

                  this.Log.Info(nameof(CanStartFittingState), "Hearing aids are not ready for fitting.");
                  return false;
               }
            }
            finally
            {
               // Detaching in finally keeps these handlers from running after this method returns,
               // including when it returns early or throws.
               this.StateMachine.ActiveDeviceModels.ForEach(deviceModel =>
               {
                  deviceModel.HearingAidReadError -= StartFitCompleted;
                  deviceModel.HearingAidReadProgressUpdate -= StartFitCompleted;
               });
            }
         }

         // A narrowed side, for example both sides becoming Left after the right aid is removed,
         // is persisted before the fitting continues.
         if (fittingSide != this.StateMachine.FittingSide)
         {
            await this._fittingSideAccess.UpdateFittingSideAsync(fittingSide, true);
         }

         this.Log.Info(nameof(CanStartFittingState), $"Hearing aids are ready for fitting ({fittingSide}).");
         return true;
      }

      /// <summary>
      /// A null device model counts as neither ready, failed nor removed.
      /// </summary>
      private static bool AidIsReadyToBeFit(IDeviceModel deviceModel) => deviceModel?.HearingAidInitializationState == HearingAidInitializationState.Completed;

      private static bool AidHasInitializationError(IDeviceModel deviceModel) => deviceModel != null && deviceModel.HearingAidInitializationState.IsFailed();

      private static bool AidHasBeenRemoved(IDeviceModel deviceModel) => deviceModel?.HearingAidInitializationState == HearingAidInitializationState.Removed;

      /// <summary>
      /// Starts a remote read on each applicable side and awaits completion through
      /// _remoteFittingCompletionSource. Returns true only when no side is still awaited and none
      /// failed; on success it rebuilds the start-fitting aids from the device models.
      /// </summary>
      private async Task<bool> CanStartRemoteFittingAsync()
      {
         var sideWaitingFor = this.StateMachine.FittingSide;
         var sideNotReadyForFit = FittingSide.None;
         var sideRemovedFromFit = FittingSide.None;
         var sideWaitingForLock = new object();

         // A fresh source is created for each attempt, so an earlier completed source cannot end
         // this wait.
         this._remoteFittingCompletionSource = new TaskCompletionSource<bool>();

         this._canStartRemoteFittingErrorHandler = (sender, args) =>
         {
            // Events whose sender is not a DeviceModel are ignored and never complete the wait.
            var deviceModel = sender as DeviceModel;
            if (deviceModel == null) return;

            this.Log.Info(nameof(CanStartFittingState), FormattableString.Invariant($"{deviceModel.Side}: {deviceModel.LoggingIdentity} has read error: {deviceModel.HearingAidInitializationState}"));
            if (AidHasInitializationError(deviceModel))
            {
               lock (sideWaitingForLock)
               {
                  // A failed side stops being awaited and is marked as not ready, which makes the
                  // final result false.
                  sideWaitingFor = sideWaitingFor.RemoveSide(deviceModel.Side);
                  sideNotReadyForFit = sideNotReadyForFit.AddSide(deviceModel.Side);
               }
            }
            if (AidHasBeenRemoved(deviceModel))
            {
               lock (sideWaitingForLock)
               {
                  sideWaitingFor = sideWaitingFor.RemoveSide(deviceModel.Side);
                  // A removed side is no longer awaited and is later taken out of the fitting
                  // side, but it does not make the result false.
                  sideRemovedFromFit = sideRemovedFromFit.AddSide(deviceModel.Side);
               }
            }

            // This check runs outside the lock, so both handlers use TrySetResult, which does
            // nothing once the source has been completed.
            if (sideWaitingFor == FittingSide.None && !this._remoteFittingCompletionSource.Task.IsCompleted)
            {
               this._remoteFittingCompletionSource.TrySetResult(true);
            }
         };

         // Only a Completed state clears a side here. Other progress updates just log and re-test
         // whether the wait can end.
         this._canStartRemoteFittingStatusUpdatedHandler = (sender, args) =>
         {
            var deviceModel = sender as DeviceModel;
            if (deviceModel == null) return;

            this.Log.Info(nameof(CanStartFittingState), FormattableString.Invariant($"{deviceModel.Side}: Checking if  {deviceModel.LoggingIdentity} is ready."));
            if (AidIsReadyToBeFit(deviceModel))
            {
               lock (sideWaitingForLock)
               {
                  sideWaitingFor = sideWaitingFor.RemoveSide(deviceModel.Side);
               }
            }

            if (sideWaitingFor == FittingSide.None && !this._remoteFittingCompletionSource.Task.IsCompleted)
            {
               this._remoteFittingCompletionSource.TrySetResult(true);
            }
         };

         try
         {
            // Handlers are attached before each read starts, so a side's events can be caught as
            // soon as its read begins.
            this.StateMachine.FittingSide.DoForApplicableDORMEREX2Sides((Side side) =>
            {
               var deviceModel = this.StateMachine.ActiveDeviceModels[side];
               deviceModel.HearingAidReadError += this._canStartRemoteFittingErrorHandler;
               deviceModel.HearingAidReadProgressUpdate += this._canStartRemoteFittingStatusUpdatedHandler;

               var wirelessCommManager = this.CommunicationsManager as IWirelessCommunicationsManager;
               if (wirelessCommManager != null)
               {
                  wirelessCommManager.ReadInstrumentForRemoteFitting(side);
               }
               else
               {
                  throw new InvalidOperationException("Unknown communications manager implementation. Cannot read discovered aid.");
               }
            });

            // This wait has no timeout of its own. It ends when the handlers settle every side, or
            // when OnStateMachineStopped sets the result to false.
            await this._remoteFittingCompletionSource.Task.ConfigureAwait(false);
         }
         finally
         {
            // Detaching iterates DoForApplicableSides while attaching used
            // DoForApplicableDORMEREX2Sides; both must cover the same device models.
            this.StateMachine.FittingSide.DoForApplicableSides(
               (side) =>
               {
                  var deviceModel = this.StateMachine.ActiveDeviceModels[side];
                  deviceModel.HearingAidReadError -= this._canStartRemoteFittingErrorHandler;
                  deviceModel.HearingAidReadProgressUpdate -= this._canStartRemoteFittingStatusUpdatedHandler;
               });
         }

         // The completion result value is not used. Readiness comes from the side sets, so a wait
         // ended by a stop, with sides still awaited, yields false.
         bool isReadyForFit = sideNotReadyForFit == FittingSide.None && sideWaitingFor == FittingSide.None;
         if (isReadyForFit)
         {
            var newStartFittingAids = new Pair<IStartFittingAid>();
            // Example: fitting side Both with the right aid removed gives Left, which is then
            // persisted.
            var updatedFittingSideToRemove = this.StateMachine.FittingSide.RemoveSide(sideRemovedFromFit);
            if (updatedFittingSideToRemove != this.StateMachine.FittingSide)
            {
               await this._fittingSideAccess.UpdateFittingSideAsync(updatedFittingSideToRemove, true);
            }

            // Every active device model, not only the remaining sides, supplies a start-fitting
            // aid built from its virtual hearing aid and configuration key.
            this.StateMachine.ActiveDeviceModels.ForEachSide((deviceModel, side) =>
            {
               var startFittingAid = new StartFittingAidFromVirtualHearingAid(
                                  deviceModel.VirtualHearingAid,
                                  deviceModel.MarketedHearingAidController.MarketedHearingAidConfigurationKey,
                                  deviceModel.ParameterAccessor.IsBrandedBySuite);
               newStartFittingAids[side] = startFittingAid;
            });

            this._startFittingAidsAccess.UpdateStartFittingAids(newStartFittingAids);
         }
         else
         {
            // A user cancel shows no error message.
            if (this.StateMachine.CancelStatus != CancelStatus.CanceledByUser)
            {
               var sidesWaitingForInitializationError = sideWaitingFor.AddSide(sideNotReadyForFit);
               if (this.StateMachine.ActiveDeviceModels.ViewFrom(sidesWaitingForInitializationError).Any(x => !x.HasUserBeenNotifiedOfFailedInitializationState))
               {
                  FittingSide sidesNotConnected = FittingSide.None;
                  // Each single side is tested for connection. Disconnected sides get the
                  // terminating read error.
                  foreach (FittingSide side in this.StateMachine.FittingSide.GetSingleSideIterator())
                  {
                     if (!this.StateMachine.ActiveDeviceModels[side].FittingConnectionStatusProvider.FittingConnectionStatus.IsConnected())
                        sidesNotConnected = sidesNotConnected.AddSide(side);
                  }
                  if (sidesNotConnected != FittingSide.None)
                  {
                     StartFittingStateUtilities.DisplayTerminatingFittingDueToIncompleteReadError(this, sidesNotConnected);
                  }
                  else
                  {
                     // When every aid is connected, the failure is handed to the remote devices
                     // information provider instead of showing the read error.
                     this.StateMachine.RemoteDevicesInformationProvider.HandleRemoteDevicesInvalidInformation();
                  }
               }
            }
         }

         return isReadyForFit;
      }

      /// <summary>
      /// Releases a pending remote read wait with false so EnterAsync can finish, then runs the
      /// base stop handling.
      /// </summary>
      public override void OnStateMachineStopped()
      {
         if (this._remoteFittingCompletionSource?.Task.IsCompleted == false)
         {
            this._remoteFittingCompletionSource.TrySetResult(false);
         }
         base.OnStateMachineStopped();
      }
   }
}

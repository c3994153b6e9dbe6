using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;
using ProFit.Framework.Communications.Audiometer;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.Managers;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Interfaces;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.UserInterface;
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFitStringEnums;

namespace ProFit.Framework.Communications.CommunicationsManagers
{
	public abstract class CommunicationsManager : ICommunicationsManager, IInternalCommunicationsManager
	{
		#region Shutdown Members

		private ICommunicationsTaskRunner _communicationsTaskRunner;
		private readonly IProgrammerStatusUpdater _programmerStatusUpdater;
		private readonly ErrorMessageManager _errorMessageManager;
		private readonly DisplayWarningMessageManager _displayWarningMessageManager;
		private readonly HandleExceptionManager _handleExceptionManager;
		private IAudiometerManager _audiometerManager;
		private readonly IBasicLog _log;
		private readonly CancellationTokenSource _shutdownCancellationTokenSource = new();

		#endregion

		#region Properties

		public abstract IProgrammerModel ProgrammerModel { get; }
		protected abstract void BeginDiscoveryShutdown();
		protected abstract Task WaitForDiscoveryShutdownCompleteAsync(CancellationToken cancellationToken = default);
		protected abstract void ShutdownProgrammerModel();
		public abstract Task StopAllDiscoveryAsync(CancellationToken cancellationToken = default);

		public void UpdateStartFittingState(FittingType fittingType, FittingSide fittingSide)
		{
			FittingType = fittingType;
			FittingSide = fittingSide;
		}

		public FittingType FittingType { get; private set; }

		public FittingSide FittingSide { get; private set; }

		public bool ShouldProceedWithDiscovery { get; set; } = true;

		private readonly IPair<FeatureCommandAgent> _featureCommandAgents = new Pair<FeatureCommandAgent>();

		/// <summary>
		/// Both events start set, so discovery may begin on either side until something resets
		/// them.
		/// </summary>
		public IReadOnlyPair<AsyncManualResetEvent> CanStartDiscoveryEvents { get; } =
			new Pair<AsyncManualResetEvent>(new AsyncManualResetEvent(true), new AsyncManualResetEvent(true));

		#endregion

		protected CommunicationsManager(IBeginInvoke beginInvoke, IProgrammerModel programmerModel,
			ICommunicationsUI communicationsUi, IProgrammerStatusUpdater programmerStatusUpdater)
		{
			_programmerStatusUpdater = programmerStatusUpdater;
			BeginInvoke = beginInvoke;
			CommunicationsUI = communicationsUi;
			_log = BasicLogManager.GetLogger<CommunicationsManager>();

			_errorMessageManager = new ErrorMessageManager(beginInvoke, CommunicationsUI.MessageProvider);
			_displayWarningMessageManager =
				new DisplayWarningMessageManager(beginInvoke, CommunicationsUI.MessageProvider);
			_handleExceptionManager = new HandleExceptionManager(beginInvoke, CommunicationsUI.MessageProvider,
				IsLiveFittingActiveForEitherSide, _displayWarningMessageManager);

			// With a null programmer no task runner is created, so TaskRunner stays null and any
			// feature command agent built later gets a null runner.
			if (!programmerModel.IsNullProgrammer)
			{
				ICommunicationsTaskDataProvider communicationsTaskDataProvider =
					new CommunicationsTaskDataProvider(this);
				// The status callback reads the property each time it is called, so it sees
				// whichever state machine is current. Before one exists it reports not connected.
				_communicationsTaskRunner = new CommunicationsTaskRunner(communicationsTaskDataProvider,
					_shutdownCancellationTokenSource.Token,
					() => ProgrammerStateMachine?.ProgrammerStatus ?? ProgrammerConnectionStatus.NotConnected);
			}
		}

		#region Common Communications

		private Func<Task> _pendingRefreshCommand;
		private bool _doNotMarkNextRefreshAsPending;

		public ICommunicationsUI CommunicationsUI { get; }

		public IBeginInvoke BeginInvoke { get; }

		public IDeviceModel GetDeviceModel(Side side)
		{
			return ProgrammerModel?.DeviceModels[side];
		}

		public IAudiometerManager GetAudiometerManager()
		{
			if (_audiometerManager == null)
			{
				_audiometerManager = new AudiometerManager(this);
			}

			return _audiometerManager;
		}

		#endregion

		#region Accessors

		public ProgrammerStateMachine ProgrammerStateMachine { get; private set; }

		public ICommunicationsTaskRunner TaskRunner => _communicationsTaskRunner;

		public FeatureCommandAgent GetFeatureCommandAgent(Side side)
		{
			if (_featureCommandAgents[side] == null)
			{
				_featureCommandAgents[side] = new FeatureCommandAgent(TaskRunner, side);
			}

			return _featureCommandAgents[side];
		}

		#endregion

		public void StartProgrammerStateMachine(ICloudRemoteSessionConnectionManager remoteSessionConnectionManager)
		{
			if (ProgrammerModel.IsNullProgrammer)
			{
				return;
			}

			// A state machine that is still executing is kept, so calling this again while it runs
			// never creates a second one.
			if (ProgrammerStateMachine?.IsExecuting != true)
			{
				ProgrammerStateMachine = new ProgrammerStateMachine(ProgrammerModel, this, _programmerStatusUpdater,
					CommunicationsUI, remoteSessionConnectionManager);
			}
		}

		#region Shutdown

		public bool IsShuttingDown { get; private set; }

		public event EventHandler ShutdownStarted;

		public void BeginShutdown()
		{
			IsShuttingDown = true;

			// This is cancelled first so the task runner, which was built with this token, stops
			// taking work before anything else is torn down.
			_shutdownCancellationTokenSource.Cancel();

			if (ProgrammerModel.IsNullProgrammer)
			{
				// Nothing to stop.
				return;
			}

			// Do this stuff in an async context as a workaround. We should try to avoid async void calls, but the fact is that we can't properly wait
			// for this stuff to complete inside this call.

			Task.Run(() =>
			{
				// First send the Shutdown command to all of our command agents.
				_featureCommandAgents.ForEach(agent => agent.Shutdown());

				// Tell the discovery stuff to shut down, but don't wait for it just yet. We can use that time to finish up our other stuff.
				BeginDiscoveryShutdown();

				// Next, stop the state machine.
				ProgrammerStateMachine?.Stop();

				//NOTE: below we will wait for the discovery procedures to finish before fully shutting down the programmer.

				// Fire off the ShutdownStarted event. This allows other components to do their work. 
				// Note that this must come after we shut down all our command agents. We want any pending commands to stop immediately, yes.
				ShutdownStarted?.Invoke(this, EventArgs.Empty);
			});
		}

		public Exception WaitForShutdownComplete(bool showWaitDialog)
		{
			try
			{
				// This must always happen before anything else, or else some EventAggregator listeners are going to crash when they process other shutdown messages
				// and try to chat with the CommunicationsManager.
				_audiometerManager?.Dispose();
				_audiometerManager = null;

				// If the programmer is null, then we haven't begun shutdown ... and that means we also haven't yet done our discovery shutdown.

				if (ProgrammerModel?.IsNullProgrammer == true)
				{
					// With no real programmer there is no discovery or state machine to wait on,
					// but the model still has to be shut down.
					ShutdownProgrammerModel();
					return null;
				}

				var waitDialogShowTime = TimeSpan.FromSeconds(0.5);
				// The wait budget is three minutes plus the half second spent before the wait
				// dialog appears, so the dialog time is not taken out of the three minutes.
				var longMaxWait = TimeSpan.FromMinutes(3) + waitDialogShowTime;
				using var longMaxWaitToken = new CancellationTokenSource(longMaxWait);
				// The whole teardown runs off the calling thread so the caller can time it out.
				// Order matters: discovery must finish before the state machine is awaited, and
				// the programmer model is shut down before the task runner.
				var waitTask = Task.Run(async () =>
				{
					// Make sure that the discovery shutdown has completed.

					try
					{
						// A timeout here is swallowed so the rest of the teardown still runs. The
						// same token later limits the outer wait, so both share one deadline.
						await WaitForDiscoveryShutdownCompleteAsync(longMaxWaitToken.Token).ConfigureAwait(false);
					}
					catch (OperationCanceledException)
					{
					}

					// Wait for the state machine to be fully shut down. 
					ProgrammerStateMachine?.WaitForFinished();

					// This will unsubscribe us from anything and everything ... so do it now.
					ShutdownProgrammerModel();

					// Then the task runner
					if (_communicationsTaskRunner != null)
					{
						_communicationsTaskRunner.Shutdown();
						_communicationsTaskRunner = null;
					}

					CommunicationsUI.HideWaitDialog(WaitDialogType.CommBusyWaitDialog);
				});

				// If teardown ends within half a second no dialog is shown. Otherwise the dialog
				// is shown only when asked for, and the task itself hides it at the end.
				if (!((IAsyncResult)waitTask).AsyncWaitHandle.WaitOne(waitDialogShowTime))
				{
					if (showWaitDialog)
					{
						// Either the state machine or command agent hasn't finished executing a lengthy command. Show a wait dialog.
						CommunicationsUI.ShowWaitDialog(WaitDialogType.CommBusyWaitDialog, false);
					}

					try
					{
						// This waits without throwing the task's own fault. Only the deadline
						// token can end it early, and that is reported as an incomplete write
						// instead of hanging the caller.
						waitTask.WaitWithoutException(longMaxWaitToken.Token);
					}
					catch (OperationCanceledException)
					{
						// We waited too long; one or both of the state machines or command agents didn't cancel for whatever reason. Bail out and force the issue.
						return new IncompleteWriteException();
					}
				}

				// This is null when teardown succeeded, otherwise the task's aggregate fault. It
				// is returned to the caller, never thrown.
				return waitTask.Exception;
			}
			finally
			{
				// Make sure this stuff is disposed
				_shutdownCancellationTokenSource.Dispose();

				// Since we might have SOME non-state machine discovery going on, unsubscribe from stuff.
				ShutdownProgrammerModel();
			}
		}

		#endregion

		#region Live Fitting

		public bool ProgrammerStateMachinesFullyStarted
		{
			get
			{
				ProgrammerStateMachine progSM = ProgrammerStateMachine;
				// This is true only once the state machine supports both sides, so a one-sided
				// start does not count as fully started.
				return progSM != null && progSM.DeviceStateMachines.SupportedSide.Equals(FittingSide.Binaural);
			}
		}

		public void OnMHacCreatedForReconnection()
		{
			PerformBinauralHacHookupIfNecessary();
		}
		
		private void PerformBinauralHacHookupIfNecessary()
		{
			if (FittingType.AllowsBinauralSynchronization())
			{
				// Binaural references are linked only when both sides have a marketed controller.
				// If one side is still missing, nothing is linked.
				IMarketedHearingAidController hacRight = ProgrammerModel.DeviceModels.Right.LiveFittingInfo?.MarketedHearingAidController;
				IMarketedHearingAidController hacLeft = ProgrammerModel.DeviceModels.Left.LiveFittingInfo?.MarketedHearingAidController;

				if (hacRight != null && hacLeft != null)
				{
					BinauralHearingAidConnector.ConnectAllBinauralReferences(hacLeft.HearingAidController, hacRight.HearingAidController);
				}
			}
		}

		public async Task TerminateFittingAsync(FittingSide side, bool shuttingDown)
		{
			// All the chosen sides leave live fitting together. The UI reset below always covers
			// both sides and shuts down both command agents, whatever side was passed.
			await Task.WhenAll(ProgrammerModel.DeviceModels.ViewFrom(side)
				.Select(dm => dm.ExitLiveFittingAsync(shuttingDown, false, true))).ConfigureAwait(false);

			try
			{
				IProgrammerUserInterface programmerUi =
					ProgrammerModel?.ProgrammerConnection?.GetComponent<IProgrammerUserInterface>();

				if (programmerUi != null)
				{
					await programmerUi.ResetStateForSideAsync(FittingSide.Left.ToPrinozo(),
							ProgrammerUiState.TgoButtonDisabled)
						.ConfigureAwait(false);
					await programmerUi.ResetStateForSideAsync(FittingSide.Right.ToPrinozo(),
							ProgrammerUiState.TgoButtonDisabled)
						.ConfigureAwait(false);
				}

				_featureCommandAgents.Left?.Shutdown();
				_featureCommandAgents.Left = null;
				_featureCommandAgents.Right?.Shutdown();
				_featureCommandAgents.Right = null;
			}
			catch (Exception ex)
			{
				// If we fail to reset the programmer UI we won't act on the error. The most likely cause of this is
				// that the connection was severed and we exceeded the number of retries.
				_log.Info($"Failure to reset programmer UI during termination of fitting interface: {ex.Message}");
			}
		}

		#endregion

		#region Command Execution

		public IAidDiscoveryData GetFittingAidDiscoveryData(Side side)
		{
			return ProgrammerModel.DeviceModels[side] != null
			       && ProgrammerModel.DeviceModels[side].IsInLiveFitting
			       && ProgrammerModel.DeviceModels[side].DeviceConnectionManager.InstrumentConnectionStatus.IsConnected()
				? new FittingAidDiscoveryData(ProgrammerModel.DeviceModels[side])
				: null;
		}

		public bool GetLastInstrumentConnectionStatus(Side side)
		{
			return GetDeviceModel(side).InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected();
		}

		public async Task ActivatePresetAsync(Side side, int presetIndex, Action postAction)
		{
			try
			{
				await ActivatePresetsInCorrectOrderAsync(side, presetIndex, postAction).ConfigureAwait(false);
			}
			catch (MemoryIndexInvalidException)
			{
				throw;
			}
			catch (Exception ex)
			{
				HandleActivateMemoryError(side, ex);
			}
		}

		/// <summary>
		/// On platform 8 or later, when the other side is in a fitting, a change from telecoil here
		/// to omni there is held back as a pending refresh. The refresh is replayed after the next
		/// preset change. The opposite change, omni here to telecoil there, sets a flag so the next
		/// telecoil change is not deferred and the flag is cleared instead.
		/// </summary>
		private async Task ActivatePresetsInCorrectOrderAsync(Side side, int presetIndex, Action postAction)
		{
			IDeviceModel thisDeviceModel = GetDeviceModel(side);
			var thisVHA = thisDeviceModel.VirtualHearingAid;
			// A prior write must complete before the preset changes. The argument is passed
			// through as given.
			await thisDeviceModel.WaitForWriteIsCompletedAsync(10).ConfigureAwait(false);

			if (thisVHA != null &&
				// Need to determine whether the this side is a device that should active the environment on the other side.
				GetDeviceModel(side.OtherSide()).FittingConnectionStatusProvider.FittingConnectionStatus ==
				FittingConnectionStatus.ConnectedInFitting &&
				(int)thisVHA.FirmwareConfigurationVersion.FirmwarePlatform >= 8)
			{
				EnvironmentName thisEnvironment = PresetUtils.GetPresetEnvironment(thisVHA, presetIndex);
				var otherDeviceVHA = GetDeviceModel(side.OtherSide()).VirtualHearingAid;
				EnvironmentName otherEnvironment = PresetUtils.GetPresetEnvironment(otherDeviceVHA, presetIndex);
				if (otherDeviceVHA != null &&
					thisEnvironment.EnvironmentType == EnvironmentType.Telecoil &&
					otherEnvironment.EnvironmentType == EnvironmentType.General)
				{
					// Do not force a refresh if we do not need it.
					if (!_doNotMarkNextRefreshAsPending)
					{
						// We need to mark the side that already as the new preset as pending for a refresh and force
						// it to send a command to the aid to query the new preset that we just changed to
						// Because the w8 microcode is leaving the preset name as the previous preset name.
						_pendingRefreshCommand = async () =>
						{
							if (await thisDeviceModel.InstrumentConnectionStatusProvider
									    .VerifyInstrumentConnectionStatusAsync(true)
								    == InstrumentConnectionStatus.Connected)
							{
								await thisDeviceModel.LastKnownProtocolCommandStateProvider
									.SetActivePresetAsync(presetIndex)
									.ConfigureAwait(false);
								postAction?.Invoke();
							}
						};
						// Returning here skips activating this side now. The activation happens
						// only when a later call replays the pending command.
						return;
					}
					else
					{
						_doNotMarkNextRefreshAsPending = false;
					}
				}
				else if (_pendingRefreshCommand == null &&
						 otherDeviceVHA != null &&
						 otherEnvironment.EnvironmentType == EnvironmentType.Telecoil
						 && thisEnvironment.EnvironmentType == EnvironmentType.General)
				{
					_doNotMarkNextRefreshAsPending = true;
				}
			}

			// This will be null when the programmer doesn't have the hardware pairing, but the software does.
			if (thisVHA == null
			    || await thisDeviceModel.InstrumentConnectionStatusProvider
				    .VerifyInstrumentConnectionStatusAsync(true) ==
			    InstrumentConnectionStatus.NotConnected)
			{
				ForceLiveDisconnectedMode(side);
			}
			else
			{
				await thisDeviceModel.LastKnownProtocolCommandStateProvider.SetActivePresetAsync(presetIndex)
					.ConfigureAwait(false);
				postAction?.Invoke();
			}

			// If this is not null and we are in a command where we do not the aid to reset the environment
			// Then send the pending refresh
			if (_pendingRefreshCommand != null)
			{
				await _pendingRefreshCommand().ConfigureAwait(false);
				_pendingRefreshCommand = null;
			}
		}

		private void HandleActivateMemoryError(Side side, Exception ex)
		{
			// Only communication failures produce a message. Any other exception is dropped here
			// silently.
			if (ex is CommunicationsException)
			{
				string errorMessage = string.Empty;
				if (Side.Left == side)
				{
					errorMessage = UITranslator.GetString(ProFitStringKeys.ID_DORMEREX_ERR_ACTIVATE_MMO_WHILE_LEFT);
				}
				else if (Side.Right == side)
				{
					errorMessage = UITranslator.GetString(ProFitStringKeys.ID_DORMEREX_ERR_ACTIVATE_MMO_WHILE_RIGHT);
				}

				HandleExceptionIfNeeded(side.ToFittingSide(), errorMessage, ex);
			}
		}

		#endregion

		#region Disconnect Handling

		public async Task ForcePermanentLiveDisconnectedModeAsync(Side side)
		{
			// No message is shown because the side then leaves live fitting entirely.
			ForceLiveDisconnectedMode(side, false);

			await GetDeviceModel(side).ExitLiveFittingAsync(false, false, true);
		}

		public void ForceLiveDisconnectedMode(FittingSide side)
		{
			ForceLiveDisconnectedMode(side, true);
		}

		/// <summary>
		/// A side is forced only if it is in live fitting, not already disconnected, allowed by its
		/// reconnection plan, and not permanently disconnected. The user is told only about sides
		/// that actually changed. Device updates and a missing programmer connection suppress the
		/// message.
		/// </summary>
		public void ForceLiveDisconnectedMode(FittingSide side, bool notifyUser)
		{
			SideHelper forcedSides = new SideHelper(FittingSide.None);

			foreach (IDeviceModel deviceModel in ProgrammerModel.DeviceModels.ViewFrom(side))
			{
				IReconnectionPlanManager reconnectionPlanManager =
					deviceModel?.GetDeviceModelComponent<IReconnectionPlanManager>();

				if (deviceModel != null
				    && deviceModel.IsInLiveFitting
				    && !deviceModel.IsInLiveDisconnectedMode
				    && reconnectionPlanManager.ReconnectionPlan.AllowForcedLiveDisconnectedMode
				    && deviceModel.FittingConnectionStatusProvider.FittingConnectionStatus !=
				    FittingConnectionStatus.PermanentlyDisconnected)
				{
					_log.Info($"Forcing Live Disconnected Mode for {side} side.");
					deviceModel.GetDeviceModelComponent<IReportConnectionActivity>()
						.UpdateFittingConnectionStatus(FittingConnectionStatus.LiveDisconnectedMode);
					forcedSides.Add(deviceModel.Side);
				}
			}

			if (notifyUser && !FittingType.IsDeviceUpdate()
			               && ProgrammerModel.HasProgrammerConnection
			               && !forcedSides.IsNone)
			{
				ShowStandardDisconnectedMessage(forcedSides.Side);
			}
		}

		public void ForceLiveDisconnectedMode(Side side)
		{
			ForceLiveDisconnectedMode(side.ToFittingSide(), true);
		}

		public void ForceLiveDisconnectedMode(Side side, bool notifyUser)
		{
			ForceLiveDisconnectedMode(side.ToFittingSide(), notifyUser);
		}

		public void ShowStandardDisconnectedMessageForDisconnectedSides()
		{
			if (!ProgrammerModel.IsEitherSideInALiveFitting())
			{
				return;
			}

			FittingSide disconnectedSides = FittingSide.None;
			foreach (var sideModel in ProgrammerModel.DeviceModels)
			{
				if (sideModel.FittingConnectionStatusProvider.FittingConnectionStatus.IsInFitting() &&
				    !sideModel.FittingConnectionStatusProvider.FittingConnectionStatus.IsConnected())
				{
					disconnectedSides = disconnectedSides.AddSide(sideModel.Side);
				}
			}

			// If no side qualifies this passes None, which ShowStandardDisconnectedMessage
			// ignores.
			ShowStandardDisconnectedMessage(disconnectedSides);
		}

		public void ShowStandardDisconnectedMessage(FittingSide side)
		{
			if (side != FittingSide.None && side != FittingSide.Undefined)
			{
				foreach (IDeviceModel deviceModel in ProgrammerModel.DeviceModels.ViewFrom(side))
				{
					var reconnectionPlanManager =
						deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();
					if (reconnectionPlanManager.ReconnectionPlan.AllowStandardDisconnectedDialog)
					{
						_displayWarningMessageManager.AddMessageForSide(
							DisplayWarningMessageManager.WarningMessageCategory.AidNoLongerConnected, deviceModel.Side);
					}
				}

				_displayWarningMessageManager.DisplayWarningMessages();
			}
		}

		public void HideStandardDisconnectedMessage(FittingSide side)
		{
			if (side != FittingSide.None && side != FittingSide.Undefined)
			{
				foreach (IDeviceModel deviceModel in ProgrammerModel.DeviceModels.ViewFrom(side))
				{
					var reconnectionPlanManager =
						deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();
					if (reconnectionPlanManager.ReconnectionPlan.AllowStandardDisconnectedDialog)
					{
						// The whole requested side is passed here, not the device's own side as in
						// ShowStandardDisconnectedMessage, so removal uses the combined side
						// value.
						_displayWarningMessageManager.RemoveMessageForSide(
							DisplayWarningMessageManager.WarningMessageCategory.AidNoLongerConnected, side);
					}
				}

				_displayWarningMessageManager.DisplayWarningMessages();
			}
		}

		#endregion

		#region Utility Stuff

		public bool HandleExceptionIfNeeded(FittingSide side, Exception exception)
		{
			return HandleExceptionIfNeeded(side, GetTranslatedGenericCommunicationsErrorMessage(side), exception);
		}

		public bool HandleExceptionIfNeeded(Side side, Exception exception)
		{
			return HandleExceptionIfNeeded(side.ToFittingSide(),
				GetTranslatedGenericCommunicationsErrorMessage(side.ToFittingSide()), exception);
		}

		public bool HandleExceptionIfNeeded(FittingSide side, string errorMsg, Exception exception)
		{
			//This call was for both sides so refer back this method with split sides
			if (side != FittingSide.Right && side != FittingSide.Left)
			{
				bool resultRight = HandleExceptionIfNeeded(FittingSide.Right, errorMsg, exception);

				bool resultLeft = HandleExceptionIfNeeded(FittingSide.Left, errorMsg, exception);

				//The excpetion handling should always be the same for both sides if we are in a binaural fitting
				Debug.Assert(resultRight == resultLeft);
				return resultRight && resultLeft;
			}

			return _handleExceptionManager.HandleExceptionIfNeeded(side, errorMsg, exception);
		}
		/// <summary>
		/// Both gets an empty string, because it matches none of the branches.
		/// </summary>
		public string GetTranslatedGenericCommunicationsErrorMessage(FittingSide side)
		{
			string errMsg = string.Empty;

			if (FittingSide.Left == side)
			{
				errMsg = UITranslator.GetString(ProFitStringKeys.ID_LEFT_DORMEREX_ERR_COMMUNICATION_WITH_LEFT);
			}
			else if (FittingSide.Right == side)
			{
				errMsg = UITranslator.GetString(ProFitStringKeys.ID_RIGHT_DORMEREX_ERR_COMMUNICATION_WITH_RIGHT);
			}
			else if (side == FittingSide.Undefined || FittingSide.None == side)
			{
				errMsg = UITranslator.GetString(ProFitStringKeys.ID_DORMEREX_ERROR_COMM_WITH_PROGRAMMER);
			}

			return errMsg;
		}

		public bool IsLiveFittingActiveForEitherSide()
		{
			return ProgrammerModel?.IsEitherSideInALiveFitting() == true;
		}

		/// <summary>
		/// This throws if called before the state machine has been started.
		/// </summary>
		public bool IsProgrammerConnected()
		{
			return ProgrammerStateMachine.ProgrammerStatus == ProgrammerConnectionStatus.ConnectedButNotReady
				   || ProgrammerStateMachine.ProgrammerStatus == ProgrammerConnectionStatus.Ready;
		}

		#endregion
	}

	public class InstrumentTransitionStateEventArgs : EventArgs
	{
		public readonly FittingSide Side;
		public readonly InstrumentTransitionState TransitionState;

		internal InstrumentTransitionStateEventArgs(FittingSide side, InstrumentTransitionState transitionState)
		{
			Side = side;
			TransitionState = transitionState;
		}
	}

	public static class CommunicationsManagerFactory
	{
		public static ICommunicationsManager GetCommunicationsManager(IProgrammerModel programmerModel,
			IBeginInvoke beginInvoke, ICommunicationsUI communicationsUI, IProgrammerStatusUpdater programmerStatusUpdater)
		{
			// A wireless programmer model that does not implement the wireless interface is passed
			// on as null.
			if (programmerModel.ProgrammerInformation.IsWireless)
			{
				return new WirelessCommunicationsManager(programmerModel as IWirelessProgrammerModel, beginInvoke,
					communicationsUI, programmerStatusUpdater);
			}
			else
			{
				return new WiredCommunicationsManager(programmerModel, beginInvoke, communicationsUI, programmerStatusUpdater);
			}
		}
	}
}

namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews
{
	using System;
	using System.Globalization;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Threading;

	using AdjustmentBinding;

	using Application.FittingLogicCore;

	using Framework.Communications.Interfaces;
	using Framework.Components;
	using Framework.Undo;

	using ProFit.Controls.CustomMessageCore;
	using ProFit.Controls.General.WPF;

	using ProFitStringEnums;

	using PRINOZO.Common.ComponentFramework.Data;

	using Nito.AsyncEx;

	using Zenrovio.Shared.Controls.WPF;

	/// <summary>
	/// Logic class for the stuff that's common to the wireless accessory pairing/unpairing view models
	/// </summary>
	public abstract class AccessoriesViewModelBase : AdjustmentFittingViewModel
	{
		#region Constants

		/// <summary>
		/// The accessory type string that selects the remote-control wording in the pairing error
		/// message.
		/// </summary>
		internal const string RemoteControlIdentifier = "REMOTE_CONTROL";

		/// <summary>
		/// 60 * 1000 ms gives 60 seconds of pairing mode.
		/// </summary>
		internal const int PairingModeDurationInMilliseconds = 60 * 1000;
		/// <summary>
		/// Poll every 5000 ms, so about 12 polls fit in one 60 s pairing window.
		/// </summary>
		internal const int PairingManagerPollingInterval = 5000;
		#endregion

		#region Fields

		/// <summary>
		/// Object to obtain a lock on for accessory operations
		/// </summary>
		protected readonly AsyncMonitor AccessoryLock = new AsyncMonitor();

		/// <summary>
		/// Created in SetActive and recreated for each pairing attempt; SetInactive cancels it,
		/// disposes it and sets it to null.
		/// </summary>
		private CancellationTokenSource _pollingCancellationTokenSource;

		private readonly INavigationServices _navigationServices;
		#endregion

		#region Abstract Properties/Methods

		/// <summary>
		/// Gets the logger
		/// </summary>
		protected abstract IBasicLog Log { get; }

		/// <summary>
		/// Gets a value indicating whether the remote is paired
		/// </summary>
		public abstract bool IsRemoteControlPaired { get; }

		/// <summary>
		/// Does initialization tasks and subscribes to accessory events
		/// </summary>
		protected abstract void InitializeAccessoriesAndSubscribeToEvents();

		/// <summary>
		/// Unsubscribe from accessory events
		/// </summary>
		protected abstract void UnsubscribeFromAccessoriesEvents();

		/// <summary>
		/// The undo stack changed
		/// </summary>
		protected abstract void OnUndoStackChanged();

		/// <summary>
		/// Enters the programmer into pairing mode
		/// </summary>
		protected abstract Task EnterPairingModeAsync(string accessoryType);

		/// <summary>
		/// Exits pairing mode
		/// </summary>
		protected abstract Task ExitPairingModeAsync(string accessoryType);

		/// <summary>
		/// Checks for the new pairing results
		/// </summary>
		protected abstract Task<DateTimeOffset?> CheckForPairingResultsAsync(string accessoryTypeString, CancellationTokenSource cancellationTokenSource);

		/// <summary>
		/// Does any required delay while in pairing mode
		/// </summary>
		protected abstract Task DoPostPairingModeDelayAsync(DateTimeOffset? lastPairedAccessoryTimestamp, CancellationToken cancellationToken);

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Initializes a new instance of the <see cref="AccessoriesViewModelBase"/> class.
		/// </summary>
		/// <param name="context">
		/// The context.
		/// </param>
		/// <param name="undoManager">
		/// The undo Manager.
		/// </param>
		protected AccessoriesViewModelBase(IFittingViewModelContext context, IUndoManager undoManager, IWasSideOriginallyLiveProvider wasSideOriginallyLiveProvider)
			: base(context)
		{
			this.UndoManager = undoManager;

			// The fitting counts as simulated if either side is; see GetIsFittingSimulated for
			// each side.
			this.IsFittingSimulated = this.GetIsFittingSimulated(this.LeftFI, wasSideOriginallyLiveProvider) ||
			                          this.GetIsFittingSimulated(this.RightFI, wasSideOriginallyLiveProvider);

			_navigationServices = context.NavigationServices;
		}

		protected bool GetIsFittingSimulated(IFittingInstrument fi, IWasSideOriginallyLiveProvider wasSideOriginallyLiveProvider)
		{
			// A live side that was not live when the session began is treated as simulated, like a
			// side whose source is Simulation.
			var fiSource = fi.Source;

			return fiSource == FittingInstrumentSource.Simulation || 
			       (fiSource == FittingInstrumentSource.Live && !wasSideOriginallyLive(fi.Side)) ;
			bool wasSideOriginallyLive(Side side) => wasSideOriginallyLiveProvider.WasSideOriginallyLive(side.ToFittingSide());
		}

		#endregion

		/// <summary>
		/// Gets the undo manager
		/// </summary>
		public IUndoManager UndoManager { get; }

		/// <summary>
		/// Gets a value indicating whether accessory pairing and unpairing is allowed
		/// </summary>
		protected bool CanPerformAccessoryPairingAndUnpairing => FittingDataManager.CommServices.CommunicationsManager.ProgrammerModel.ProgrammerInformation is IPhysicalProgrammerInformation;

		/// <summary>
		/// Called when the active setting becomes this setting
		/// </summary>
		protected override void SetActive()
		{
			// SettingInactive and the token source change under the lock, so a pairing attempt
			// waiting for it sees a consistent state.
			using (this.AccessoryLock.Enter())
			{
				this.SettingInactive = false;

				// Kept when one already exists, so a repeat activation does not replace a token
				// that a running attempt is linked to.
				if (this._pollingCancellationTokenSource == null)
				{
					this._pollingCancellationTokenSource = new CancellationTokenSource();
				}
				
				this.AccessoryLock.PulseAll();
			}

			this.InitializeAccessoriesAndSubscribeToEvents();
			this.UndoManager.UndoStackChanged += this.UndoManager_UndoStackChanged;
			this.ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlockedChanged += WirelessFeatureStateProvider_IsPatientBleBlockedChanged;
			this.OnPropertyChanged(nameof(this.IsAvailable));
			base.SetActive();
		}

		private void UndoManager_UndoStackChanged(object sender, EventArgs e)
		{
			this.OnUndoStackChanged();
		}

		private void WirelessFeatureStateProvider_IsPatientBleBlockedChanged(object sender, EventArgs e)
		{
			// Only a simulated fitting re-initializes accessories when the BLE block changes.
			if (this.IsFittingSimulated)
			{
				this.InitializeAccessoriesAndSubscribeToEvents();
			}

			this.OnPropertyChanged(nameof(this.IsAvailable));
		}

		public bool IsAvailable => !ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlocked;

		/// <summary>
		/// Called when the active setting is no longer this setting
		/// </summary>
		protected override void SetInactive()
		{
			this.UndoManager.UndoStackChanged -= this.UndoManager_UndoStackChanged;
			this.ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlockedChanged -= WirelessFeatureStateProvider_IsPatientBleBlockedChanged;

			// Cancelling under the lock stops polling. If an attempt is running, WaitAsync
			// releases the lock until the pulse in AttemptToPairAccessory's finally, so its
			// pairing mode is exited before events are unsubscribed.
			using (this.AccessoryLock.Enter())
			{
				this.SettingInactive = true;
				this._pollingCancellationTokenSource.Cancel();
				
				if (this.PairingAttemptInProgress)
				{
					// Waits without blocking the dispatcher, because the attempt may need the UI
					// thread to finish.
					AsyncHelper.RunSyncWithoutBlockingDispatcher(() => this.AccessoryLock.WaitAsync());
				}
			}

			this.UnsubscribeFromAccessoriesEvents();
			this._pollingCancellationTokenSource?.Dispose();
			this._pollingCancellationTokenSource = null;
			base.SetInactive();
		}

		/// <summary>
		/// Gets a value indicating whether a pairing attempt is in progress
		/// </summary>
		protected bool PairingAttemptInProgress { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the fitting is simulated
		/// </summary>
		protected bool IsFittingSimulated { get; }

		/// <summary>
		/// Gets a value indicating whether the setting is inactive
		/// </summary>
		protected bool SettingInactive { get; private set; }

		/// <summary>
		/// Attempts to initiate accessory pairing
		/// </summary>
		protected async Task AttemptToPairAccessory(object parameter)
		{
			// A null parameter becomes an empty type string.
			string accessoryTypeString = parameter?.ToString() ?? string.Empty;

			// Abort right away if the programmer is simulated
			if (!this.CanPerformAccessoryPairingAndUnpairing)
			{
				return;
			}

			IDisposable viewBlocker = null;

			try
			{
				// The blocking context will be disposed at the end of this method
				viewBlocker = this._navigationServices.AcquireUIBlockingContext(UIActionCategory.AccessoryPairing);

				// ConfigureAwait(false) means the rest of the attempt may run off the UI thread,
				// which is why the failure message dispatches itself.
				using (await this.AccessoryLock.EnterAsync().ConfigureAwait(continueOnCapturedContext: false))
				{
					// The VM can become inactive while waiting on the lock... If the VM is inactive, skip the pairing attempt while it's in this state
					if (this.SettingInactive)
					{
						return;
					}

					// Each attempt gets a fresh token, so an earlier cancellation does not end
					// this one.
					this._pollingCancellationTokenSource?.Dispose();
					this._pollingCancellationTokenSource = new CancellationTokenSource();

					this.PairingAttemptInProgress = true;
				}

				ApplicationCursorManager.SetCursor(CursorType.Wait);

				// The linked source lets CheckForPairingResultsAsync cancel its own wait without
				// cancelling the shared polling token.
				using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(this._pollingCancellationTokenSource.Token))
				{
					this.Log.Info("Entering " + accessoryTypeString + " pairing mode");
					await this.EnterPairingModeAsync(accessoryTypeString).ConfigureAwait(false);

					DateTimeOffset? lastPairedAccessoryTimestamp;

					try
					{
						lastPairedAccessoryTimestamp = await this.CheckForPairingResultsAsync(accessoryTypeString, linkedTokenSource)
							                               .ConfigureAwait(continueOnCapturedContext: false);
						// The delay runs with CancellationToken.None, so it runs to its end even
						// after the setting becomes inactive.
						await this.DoPostPairingModeDelayAsync(lastPairedAccessoryTimestamp, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
					}
					finally
					{
						this.Log.Info("Exiting " + accessoryTypeString + " pairing mode");
						await this.ExitPairingModeAsync(accessoryTypeString).ConfigureAwait(continueOnCapturedContext: false);
					}

					return;
				}
			}
			catch (TaskCanceledException)
			{
				return;
			}
			catch (Exception ex)
			{
				this.Log.Warn(
					string.Format(CultureInfo.InvariantCulture, "ACCESSORY PAIRING - Error attempting to pair accessory: {0} - {1}", ex.GetType().Name, ex.Message),
					ex);
				this.DisplayMessageOnPairingFailure(this.SupportedSide, accessoryTypeString);

				return;
			}
			finally
			{
				// Clears the flag and wakes a SetInactive that waits in WaitAsync; that wait must
				// always be woken, even after a failure.
				using (await this.AccessoryLock.EnterAsync().ConfigureAwait(continueOnCapturedContext: false))
				{
					this.PairingAttemptInProgress = false;
					this.AccessoryLock.PulseAll();
				}

				ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
				viewBlocker?.Dispose();
			}
		}

		/// <summary>
		/// Displays a common message when pairing fails
		/// </summary>
		protected void DisplayMessageOnPairingFailure(FittingSide failedPairingSide, string accessoryType)
		{
			// Make sure we're on the UI thread
			if(!((DispatcherObject) Application.Current).Dispatcher.CheckAccess())
			{
				((DispatcherObject) Application.Current).Dispatcher.BeginInvoke(new Action(() => DisplayMessageOnPairingFailure(failedPairingSide, accessoryType)));
				return;
			}

			// FittingSide.None shows no message.
			if(failedPairingSide != FittingSide.None)
			{
				SimpleCustomWpfMessageBox.ShowWithCustomButtons(
					GetPairingErrorMessage(failedPairingSide, accessoryType),
					UITranslator.GetString(ProFitStringKeys.OK),
					UITranslator.GetString(ProFitStringKeys.Cancel),
					true,
					CustomMessageBoxIcon.Warning
				);
			}
		}

		private string GetPairingErrorMessage(FittingSide errorSide, string accessoryType)
		{
			// If the error was on the client side, then show the message that there was an issue
			if (errorSide == this.SupportedSide)
			{
				return UITranslator.GetString(ProFitStringKeys.AccessoryViewModel_PairingFailed_ClientSide);
			}
			
			// The error was on the other side, so name that side in the message
			var otherSide = errorSide == FittingSide.Right ? UITranslator.GetString(ProFitStringKeys.Right) : UITranslator.GetString(ProFitStringKeys.Left);
			
			// Show the specific accessory that failed
			ProFitStringKeys messageToDisplay = ProFitStringKeys.AccessoryViewModel_PairingFailed_GeneralError;
			
			if (accessoryType == RemoteControlIdentifier)
			{
				messageToDisplay = ProFitStringKeys.AccessoryViewModel_PairingFailed_RemoteControl;
			}

			// The translated message must hold a {0} placeholder for the side name.
			return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(messageToDisplay), otherSide);
		}
	}
}

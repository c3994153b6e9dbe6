/*
 * Drives the tinnitus stimulus panel. It exposes left/right adjustment view models for stimulus
 * mode, modulation rate and microphone mute, commands for spectral tilt, per-side play/pause and
 * launching the custom-stimulus wizard, and tooltip and warning text derived from the current
 * memory's presets. SetActive wires the panel to navigation, to per-instrument tinnitus and
 * connection events and to the undo stack, and SetInactive removes exactly that set of handlers.
 * RefreshAdjustmentViewModels builds the adjustment view models only while active and disposes
 * them otherwise. Leaving the page while any preset has a paused-stimulus intent raises a prompt
 * and throws CancelException to stop the view change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Services.Tinnitus.Implementation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.Tinnitus;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.Tinnitus.CopySettingsTargetMatchSection;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Tinnitus.StimulusSection
{
	/// <summary>
	/// MEF export with NonShared creation, so each import receives its own panel instance with its
	/// own subscriptions and command state.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class TinnitusStimulusPanelViewModel :
		TinnitusAccordionPanelViewModel
	{
		/// <summary>
		/// Consulted only by ShouldCancelStimulusEnabledChange, to learn whether auto sleep is on
		/// and to ask the user to accept enabling the stimulus anyway.
		/// </summary>
		private readonly IPromptForAutoSleepTinnitusConflict promptForAutoSleepTinnitusConflict;

		[ImportingConstructor]
		public TinnitusStimulusPanelViewModel(
			IFittingViewModelContext context,
			ICurrentMemoryIndexProvider currentMemoryIndexProvider,
			IPromptForAutoSleepTinnitusConflict promptForAutoSleepTinnitusConflict)
			: base(context, currentMemoryIndexProvider)
		{
			this.promptForAutoSleepTinnitusConflict = promptForAutoSleepTinnitusConflict;

			// Every command pairs an execute method with a can-execute method; their enabled state
			// is re-queried only when FireCanExecuteChanged is called elsewhere in this class.
			this.StartTinnitusFittingWizardCommand =
				new DelegateCommand(this.ExecuteStartTinnitusFittingWizard, this.CanExecuteStartTinnitusFittingWizard);

			// Each tilt command fixes a direction and a side: bass maps to Amplification and
			// treble to Occlusion.
			this.RightSideTiltTowardsBassCommand =
				new DelegateCommand(this.ExecuteRightSideTiltTowardsBassCommand, this.CanExecuteRightSideTiltTowardsBassCommand);
			this.RightSideTiltTowardsTrebleCommand =
				new DelegateCommand(this.ExecuteRightSideTiltTowardsTrebleCommand, this.CanExecuteRightSideTiltTowardsTrebleCommand);
			this.LeftSideTiltTowardsBassCommand =
				new DelegateCommand(this.ExecuteLeftSideTiltTowardsBassCommand, this.CanExecuteLeftSideTiltTowardsBassCommand);
			this.LeftSideTiltTowardsTrebleCommand =
				new DelegateCommand(this.ExecuteLeftSideTiltTowardsTrebleCommand, this.CanExecuteLeftSideTiltTowardsTrebleCommand);

			// The handler is built once with the panel's SupportedSide, and
			// OnTinnitusTooLoudChanged routes show and cancel requests through it per side.
			this.tooLoudMessageBox = new TinnitusTooLoudSideAwareMessageHandler(this.SupportedSide);
		}

		#region ViewModel Overrides
		/// <summary>
		/// Base activation runs first so that SupportedInstruments and the side data read below
		/// reflect the active state.
		/// </summary>
		protected override void SetActive()
		{
			base.SetActive();

			AppController.Instance.ViewChanging += this.OnNavigationViewChanging;

			// Tilt services are fetched on every activation; the tilt can-execute and execute
			// paths read the resulting field and depend on this having run.
			this.SetUpTinnitusSpectralTiltServices();

			foreach (var fi in this.SupportedInstruments)
			{
				fi.TinnitusManager.TinnitusTooLoudChanged += this.OnTinnitusTooLoudChanged;

				if (fi.TinnitusManager.TinnitusPlayPauseManager != null)
				{
					fi.TinnitusManager.TinnitusPlayPauseManager.TinnitusPlayingIntentChanged += this.OnIsStimulusPausedIntentChanged;
					fi.TinnitusManager.TinnitusPlayPauseManager.ProcessingTinnitusPlayPauseChangeComplete += this.OnTinnitusPlayPauseChangeProcessed;

					// The paused flags are the inverse of each side's playing intent, so they
					// start out matching the instrument instead of the field defaults.
					if (fi.Side == PRINOZO.Common.ComponentFramework.Data.Side.Left)
					{
						this.LeftStimulusPaused = !fi.TinnitusManager.TinnitusPlayPauseManager.IsPlayingIntent;
					}
					else if (fi.Side == PRINOZO.Common.ComponentFramework.Data.Side.Right)
					{
						this.RightStimulusPaused = !fi.TinnitusManager.TinnitusPlayPauseManager.IsPlayingIntent;
					}
				}
				else
				{
					// An instrument with no play/pause manager marks both sides paused; a later
					// instrument in the loop that has a manager then sets its own side again.
					this.RightStimulusPaused = true;
					this.LeftStimulusPaused = true;
				}

				fi.LiveDisconnectedModeChanged += this.FittingInstrument_LiveDisconnectedModeChanged;
				fi.MarketedHearingAidControllerChanged += this.FittingInstrument_MarketedHearingAidControllerChanged;
			}

			// Undo and redo can change tilt and custom-stimulus availability, so the panel listens
			// to the global undo stack while it is active.
			GlobalFittingData.Instance.UndoMgr.UndoStackChanged += this.UndoMgr_UndoRedoStackChanged;

			this.OnPropertyChanged();
		}

		/// <summary>
		/// Mirrors SetActive handler for handler. This keeps an inactive panel from reacting to
		/// instrument or navigation events, and stops those event sources from holding references
		/// to it.
		/// </summary>
		protected override void SetInactive()
		{
			base.SetInactive();

			AppController.Instance.ViewChanging -= this.OnNavigationViewChanging;

			foreach (var fi in this.SupportedInstruments)
			{
				fi.TinnitusManager.TinnitusTooLoudChanged -= this.OnTinnitusTooLoudChanged;

				if (fi.TinnitusManager.TinnitusPlayPauseManager != null)
				{
					fi.TinnitusManager.TinnitusPlayPauseManager.ProcessingTinnitusPlayPauseChangeComplete -= this.OnTinnitusPlayPauseChangeProcessed;
					fi.TinnitusManager.TinnitusPlayPauseManager.TinnitusPlayingIntentChanged -= this.OnIsStimulusPausedIntentChanged;
				}

				fi.LiveDisconnectedModeChanged -= this.FittingInstrument_LiveDisconnectedModeChanged;
				fi.MarketedHearingAidControllerChanged -= this.FittingInstrument_MarketedHearingAidControllerChanged;
			}

			GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= this.UndoMgr_UndoRedoStackChanged;
		}

		/// <summary>
		/// While active, each composite is rebuilt from its current value, a factory and a
		/// per-instrument getter. While inactive, both side adjustments are disposed and the
		/// property is cleared; the null-conditionals make this a no-op when nothing was built.
		/// </summary>
		protected override void RefreshAdjustmentViewModels()
		{
			base.RefreshAdjustmentViewModels();

			if (this.IsActive)
			{
				// The stimulus-mode factory receives ShouldCancelStimulusEnabledChange, so a
				// user's change of shape can be vetoed before it is applied.
				this.StimulusMode = this.RefreshAdjustmentViewModel(
					this.StimulusMode,
					new TinnitusStimulusModeOptionAdjustmentViewModelFactory
					{
						CancelPositionChangeFunc = this.ShouldCancelStimulusEnabledChange,
						AreBinauralDifferencesSupported = true,
					},
					this.GetTinnitusStimulusModeAdjustment);

				this.ModulationRate = this.RefreshAdjustmentViewModel(
					this.ModulationRate,
					new OptionAdjustmentViewModelFactory<TinnitusModulation>(BinauralEnablingMode.OR),
					this.GetModulationAdjustment);

				this.TinnitusMuteMic = this.RefreshAdjustmentViewModel(
					this.TinnitusMuteMic,
					new BooleanAdjustmentViewModelFactory(),
					this.GetTinnitusMuteMicAdjustment);

				// A side without a play/pause manager counts as not playing, so its paused flag
				// becomes true.
				this.LeftStimulusPaused = !(LeftFI.TinnitusManager.TinnitusPlayPauseManager?.IsPlayingIntent ?? false);
				this.RightStimulusPaused = !(RightFI.TinnitusManager.TinnitusPlayPauseManager?.IsPlayingIntent ?? false);
			}
			else
			{
				this.StimulusMode?.LeftAdjustment?.Dispose();
				this.StimulusMode?.RightAdjustment?.Dispose();
				this.StimulusMode = null;

				this.ModulationRate?.LeftAdjustment?.Dispose();
				this.ModulationRate?.RightAdjustment?.Dispose();
				this.ModulationRate = null;

				this.TinnitusMuteMic?.LeftAdjustment?.Dispose();
				this.TinnitusMuteMic?.RightAdjustment?.Dispose();
				this.TinnitusMuteMic = null;
			}
		}

		/// <summary>
		/// Routes boolean composites to the base overload, passing true for its extra argument.
		/// </summary>
		protected override BinauralBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(IBooleanAdjustmentViewModelFactory viewModelFactory, GetAdjustment getAdjustment)
		{
			return base.CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, true);
		}

		/// <summary>
		/// Routes option composites to the side-aware overload with this panel's SupportedSide.
		/// </summary>
		protected override BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getFittingAdjustment)
		{
			return this.CreateBinauralAdjustmentViewModel(viewModelFactory, getFittingAdjustment, this.SupportedSide);
		}
		#endregion

		#region Stimulus Mode
		/// <summary>
		/// Reads the stimulus-mode adjustment of the current memory's preset for the instrument's
		/// side. A missing feature or preset yields a null adjustment through the
		/// null-conditionals. Undo text and session notes are tagged with the same memory index.
		/// </summary>
		private AdjustmentInfo<TinnitusStimulusMode> GetTinnitusStimulusModeAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				this._tinnitusFeatures[fi.Side]?.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex]?.TinnitusStimulusMode,
				this.CurrentMemoryIndexProvider.CurrentMemoryIndex,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.TINNITUS_STIMULUS_SHAPE_LABEL_TEXT)),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.TinnitusStimulusMode, this.CurrentMemoryIndexProvider.CurrentMemoryIndex));
		}

		public BinauralOptionAdjustmentCompositeViewModel StimulusMode
		{
			get
			{
				return this._stimulusMode;
			}

			set
			{
				this.SetProperty(ref this._stimulusMode, value);
			}
		}

		public string LeftStimulusShapeDefinitionTooltipString => this.GetStimulusShapesTooltip(FittingSide.Left);

		public string RightStimulusShapeDefinitionTooltipString => this.GetStimulusShapesTooltip(FittingSide.Right);

		/// <summary>
		/// Builds one tooltip listing every stimulus shape. Positions come from preset 0, not the
		/// current memory, and Off is skipped. For non-Off shapes A, B and C, the result is A's
		/// tooltip, a blank line, B's tooltip, a blank line, then C's. A side with no tinnitus
		/// feature gives an empty string.
		/// </summary>
		private string GetStimulusShapesTooltip(FittingSide side)
		{
			var tinnitusFeature = this._tinnitusFeatures[side];
			if (tinnitusFeature == null)
			{
				return "";
			}

			var adjustment = tinnitusFeature.FeaturePresets[0].TinnitusStimulusMode;
			var tooltipEnumerable = adjustment.PositionMap.OrderedPositions
				.Where(mode => mode != TinnitusStimulusMode.Off)
				.Select(mode => adjustment.GetCatTooltipForPosition(mode));

			return String.Join(Environment.NewLine + Environment.NewLine, tooltipEnumerable);
		}

		/// <summary>
		/// When no specific reason is found, including when the program has no environment
		/// adjustment, the generic "disabled in this program" text is used, so this tooltip is
		/// never null.
		/// </summary>
		public string LeftTinnitusStimulusShapeToolTip =>
			this.GetStimulusDisabledMessage(this.Instruments.Left) ?? UITranslator.GetString(ProFitStringKeys.STIMULUS_IS_DISABLED_IN_THIS_PROGRAM);

		public string RightTinnitusStimulusShapeToolTip =>
			this.GetStimulusDisabledMessage(this.Instruments.Right) ?? UITranslator.GetString(ProFitStringKeys.STIMULUS_IS_DISABLED_IN_THIS_PROGRAM);

		/// <summary>
		/// Checks run in order and the first match wins: environment disabled or a
		/// disabled-environment position; a noise-offset position from _offsets; telephone, loop or
		/// receive-streaming; the current memory being an auto-streaming preset. Null means no
		/// reason applies.
		/// </summary>
		private string GetStimulusDisabledMessage(IFittingInstrument fi)
		{
			var vha = fi.VirtualHearingAid;
			var environmentAdjustment = vha.GetEnvironmentsAdjustment(this.CurrentMemoryIndexProvider.CurrentMemoryIndex);
			if (environmentAdjustment == null)
			{
				return null;
			}
			else if ((environmentAdjustment.Enabled == false) || (environmentAdjustment.Position.IsDisabledEnvironment))
			{
				return UITranslator.GetString(ProFitStringKeys.TINNITUS_SOUND_IS_ALWAYS_DISABLED_IN_SELECTED_PROGRAM);
			}
			else if (this._offsets.Contains(environmentAdjustment.Position))
			{
				return UITranslator.GetString(ProFitStringKeys.TINNITUS_SOUND_IS_ALWAYS_DISABLED_IN_NOISE_OFFSET_PROGRAMS);
			}
			else if (environmentAdjustment.Position.IsTelephoneOrLoopEnvironment || environmentAdjustment.Position.IsReceiveStreaming)
			{
				return UITranslator.GetString(ProFitStringKeys.TINNITUS_SOUND_IS_ALWAYS_DISABLED_IN_T_OR_COIL_ENVS);
			}

			else if (vha != null && vha.PresetConfiguration.AutoStreamingPresets.Contains(this.CurrentMemoryIndexProvider.CurrentMemoryIndex))
			{
				return UITranslator.GetString(ProFitStringKeys.TINNITUS_SOUND_IS_ALWAYS_DISABLED_IN_AUTOSTREAMING_PROGRAM);
			}

			return null;
		}

		/// <summary>
		/// Returns true to veto the change to position. Choosing Custom before the wizard has run,
		/// or while its values are invalid, queues the wizard launch and a refresh on the
		/// dispatcher and cancels, so the wizard opens after the current change handling unwinds.
		/// </summary>
		private bool ShouldCancelStimulusEnabledChange(FittingSide side, TinnitusStimulusMode position, int? presetIndex)
		{
			var tinnitusFeature = this._tinnitusFeatures[side];

			if (position == TinnitusStimulusMode.Custom)
			{
				var customStimulusSubFeature = tinnitusFeature.CustomStimulusSubFeature;
				var customStimulusValuesAreValid =
					customStimulusSubFeature.TinnitusWizardHasBeenRun && customStimulusSubFeature.ValuesAreValidForCustomStimulus();

				if (!customStimulusValuesAreValid)
				{
					System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
					{
						this.ExecuteStartTinnitusFittingWizard(null);
						this.RefreshAdjustmentViewModels();
					}));

					return true;
				}
			}

			// The && chain short-circuits, so the auto-sleep prompt appears only when the new
			// position is not Off, auto sleep is on and the stimulus is currently disabled in that
			// preset. presetIndex must have a value once the first two conditions hold, or .Value
			// throws.
			var shouldCancel =
				position != TinnitusStimulusMode.Off
				&& this.promptForAutoSleepTinnitusConflict.IsAutoSleepEnabled()
				&& !this.Instruments[side].TinnitusManager.IsStimulusEnabled(presetIndex.Value)
				&& !this.promptForAutoSleepTinnitusConflict.ShowPromptToAcceptTinnitusEnable();

			if (shouldCancel)
			{
				// The refresh is queued rather than run inline, so the view models are rebuilt
				// from the unchanged adjustment after the vetoed change completes.
				System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
					this.RefreshAdjustmentViewModels();
				}));

			}

			return shouldCancel;

		}
		#endregion

		#region Wizard Launch
		public DelegateCommand StartTinnitusFittingWizardCommand { get; }

		/// <summary>
		/// The wizard button is enabled only when no connection check is running, the active
		/// stimulus-mode adjustment is not disabled, the wizard has run on that side, the current
		/// preset is Custom and the side's manager supports the wizard. param must be a boxed
		/// FittingSide, or the cast throws.
		/// </summary>
		private bool CanExecuteStartTinnitusFittingWizard(object param)
		{
			if (this._checkingIfWizardCanBeLaunched)
			{
				// Wizard has already been launched
				return false;
			}

			if (this.StimulusMode?.ActiveAdjustment?.IsEnabled == false)
			{
				return false;
			}

			var side = (FittingSide)param;
			var customStimulusSubFeature = this._tinnitusFeatures[side]?.CustomStimulusSubFeature;
			if (customStimulusSubFeature?.TinnitusWizardHasBeenRun != true)
			{
				return false;
			}

			if (this._tinnitusFeatures[side]?.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex]?.TinnitusStimulusMode.Position != TinnitusStimulusMode.Custom)
			{
				return false;
			}

			if (!this.Instruments[side].TinnitusManager.IsCustomStimulusWizardSupported)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// True only while ExecuteStartTinnitusFittingWizard awaits connection checks; CanExecute
		/// returns false during that time, which blocks a second launch.
		/// </summary>
		private bool _checkingIfWizardCanBeLaunched;

		/// <summary>
		/// Sets the busy cursor and disables the command, then verifies every supported instrument
		/// concurrently if either side is in a live fitting. It then re-enables the command and
		/// either shows the disconnected message or navigates to the wizard with param. A null or
		/// false result from IsEitherSideInALiveFitting skips verification.
		/// </summary>
		private async void ExecuteStartTinnitusFittingWizard(object param)
		{
			TrackData.TrackLaunchTinnitusWizardButtonClicked();
			ApplicationCursorManager.SetCursor(CursorType.Busy);

			this._checkingIfWizardCanBeLaunched = true;
			this.StartTinnitusFittingWizardCommand.FireCanExecuteChanged();

			var areAnySidesDisconnected = false;

			if (this.FittingDataManager.CommServices.CommunicationsManager.ProgrammerModel.IsEitherSideInALiveFitting() == true)
			{
				var tasks = new List<Task>();

				foreach (var fi in this.SupportedInstruments)
				{
					// Create tasks for either side that verifies if that hearing aid is still connected
					// and updates global manager if it finds that it is not
					tasks.Add(SetupConnectionValdationWaitTask(fi));
				}

				await Task.WhenAll(tasks);
			}

			this._checkingIfWizardCanBeLaunched = false;
			this.StartTinnitusFittingWizardCommand.FireCanExecuteChanged();
			ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);

			if (areAnySidesDisconnected)
			{
				this.FittingDataManager.CommServices.CommunicationsManager.ShowStandardDisconnectedMessageForDisconnectedSides();
			}
			else
			{
				this.ViewModelContext.NavigationServices.NavigateToTinnitusFittingWizard.Execute(param);
			}

			return;

			// Each task only ever writes true to the captured flag, so the outcome does not depend
			// on which task finishes first. A side found disconnected that still reports it can
			// communicate is forced into live-disconnected mode.
			async Task SetupConnectionValdationWaitTask(IFittingInstrument fi)
			{
				if (!(await fi.SideCommServices.GetInterface<IFittingInstrumentConnectionStatusServices>().VerifyHearingAidIsConnectedInLiveFittingAsync()))
				{
					areAnySidesDisconnected = true;

					if (fi.CanCommunicateWithLiveInstrument)
					{
						this.FittingDataManager.CommServices.CommunicationsManager.ForceLiveDisconnectedMode(fi.Side, false);
					}
				}
			}

		}

		public bool CanEditCustomStimulusOnRightSide => this.CanEditCustomStimulusOnSide(FittingSide.Right);

		public bool CanEditCustomStimulusOnLeftSide => this.CanEditCustomStimulusOnSide(FittingSide.Left);

		/// <summary>
		/// Custom stimulus is editable only after the wizard has run and its values are valid; a
		/// side with no tinnitus feature gives false.
		/// </summary>
		private bool CanEditCustomStimulusOnSide(FittingSide side)
		{
			var customStimulusSubFeature = this._tinnitusFeatures[side]?.CustomStimulusSubFeature;
			if (!(customStimulusSubFeature?.TinnitusWizardHasBeenRun ?? false))
			{
				return false;
			}

			return customStimulusSubFeature?.ValuesAreValidForCustomStimulus() == true;
		}

		/// <summary>
		/// Each instrument is tested against its own CurrentPresetIndex, so one side in a custom
		/// preset is enough.
		/// </summary>
		public bool IsCustomPresetSelected => this.Instruments.Any(x =>
			x.VirtualHearingAid.IsCustomPreset(x.CurrentPresetIndex));

		#endregion

		#region Tilt Commands
		public DelegateCommand RightSideTiltTowardsBassCommand { get; }
		public DelegateCommand RightSideTiltTowardsTrebleCommand { get; }
		public DelegateCommand LeftSideTiltTowardsBassCommand { get; }
		public DelegateCommand LeftSideTiltTowardsTrebleCommand { get; }

		/// <summary>
		/// Holds the left and right tilt services; a side without a virtual hearing aid gets null.
		/// </summary>
		private void SetUpTinnitusSpectralTiltServices()
		{
			this._tinnitusSpectralTiltServices = new Pair<ITinnitusSpectralTiltService>(
				this.LeftFI.VirtualHearingAid?.GetComponent<ITinnitusSpectralTiltService>(),
				this.RightFI.VirtualHearingAid?.GetComponent<ITinnitusSpectralTiltService>());
		}

		/// <summary>
		/// In binaural mode, either side's command checks both services and is enabled if any can
		/// tilt a band; otherwise only the command's own side is checked. For example, with
		/// CurrentSide Binaural, the left bass command looks at both services.
		/// </summary>
		private bool CanExecuteTiltCommand(SpectralTiltDirection tiltDirection, FittingSide commandSide)
		{
			var side = this.CurrentSide == FittingSide.Binaural ? FittingSide.Binaural : commandSide;
			return this._tinnitusSpectralTiltServices.ViewFrom(side)
				.Any(ts => ts.SomeBandsCanTilt(this.CurrentMemoryIndexProvider.CurrentMemoryIndex, tiltDirection));
		}

		/// <summary>
		/// Scopes a trackable transaction with undoText to the side; the using block in
		/// ExecuteTiltCommand disposes it after the bands are tilted.
		/// </summary>
		private IDisposable GetEventTransaction(FittingSide side, string undoText)
		{
			var context = new EventTransactionContext(TransactionType.TrackableAction) { UndoText = undoText };
			return EventTransactionManager.CreateEventTransactionForFittingSide(context, side);
		}

		/// <summary>
		/// In binaural mode, a side whose stimulus mode is Off in the current memory is left
		/// untouched. For example, with Binaural, the right command and left Off, side becomes
		/// Right and only the right bands tilt. The busy cursor is restored in finally even if
		/// tilting throws.
		/// </summary>
		private void ExecuteTiltCommand(SpectralTiltDirection tiltDirection, FittingSide commandSide)
		{
			var side = this.CurrentSide == FittingSide.Binaural ? FittingSide.Binaural : commandSide;

			try
			{
				ApplicationCursorManager.SetCursor(CursorType.Busy);

				if (side == FittingSide.Binaural)
				{
					var otherSideTinnitusFeature = this._tinnitusFeatures[commandSide.OtherSide()];
					if (otherSideTinnitusFeature.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex].TinnitusStimulusMode.Position
						== TinnitusStimulusMode.Off)
					{
						side = commandSide;
					}
				}

				string undoText;
				// Amplification is recorded as a tilt decrease and Occlusion as an increase; the
				// undo text is the translated label plus the side name, such as the label followed
				// by " Right".
				if (tiltDirection == SpectralTiltDirection.Amplification)
				{
					TrackData.TrackTinnitusTiltDecrease(side.ToString());
					undoText = UITranslator.GetString(ProFitStringKeys.DECREASE_TINNITUS_TILT) + " " + side.ToString();
				}
				else
				{
					undoText = UITranslator.GetString(ProFitStringKeys.INCREASE_TINNITUS_TILT) + " " + side.ToString();
					TrackData.TrackTinnitusTiltIncrease(side.ToString());
				}

				// Hold event transaction for side being tilted
				using (this.GetEventTransaction(side, undoText))
				{
					// All services for the resolved side tilt inside one transaction, so a
					// binaural tilt is grouped under a single undo text.
					this._tinnitusSpectralTiltServices.ViewFrom(side).ForEach(ts =>
						ts.TiltBands(this.CurrentMemoryIndexProvider.CurrentMemoryIndex, tiltDirection));
				}
			}
			finally
			{
				ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);
			}
		}

		/// <summary>
		/// These eight wrappers only bind a fixed direction and side to the shared tilt logic.
		/// </summary>
		private bool CanExecuteRightSideTiltTowardsBassCommand(object sender)
		{
			return this.CanExecuteTiltCommand(SpectralTiltDirection.Amplification, FittingSide.Right);
		}

		private void ExecuteRightSideTiltTowardsBassCommand(object obj)
		{
			this.ExecuteTiltCommand(SpectralTiltDirection.Amplification, FittingSide.Right);
		}

		private bool CanExecuteRightSideTiltTowardsTrebleCommand(object sender)
		{
			return this.CanExecuteTiltCommand(SpectralTiltDirection.Occlusion, FittingSide.Right);
		}

		private void ExecuteRightSideTiltTowardsTrebleCommand(object obj)
		{
			this.ExecuteTiltCommand(SpectralTiltDirection.Occlusion, FittingSide.Right);
		}

		private bool CanExecuteLeftSideTiltTowardsBassCommand(object sender)
		{
			return this.CanExecuteTiltCommand(SpectralTiltDirection.Amplification, FittingSide.Left);
		}

		private void ExecuteLeftSideTiltTowardsBassCommand(object obj)
		{
			this.ExecuteTiltCommand(SpectralTiltDirection.Amplification, FittingSide.Left);
		}

		private bool CanExecuteLeftSideTiltTowardsTrebleCommand(object sender)
		{
			return this.CanExecuteTiltCommand(SpectralTiltDirection.Occlusion, FittingSide.Left);
		}

		private void ExecuteLeftSideTiltTowardsTrebleCommand(object obj)
		{
			this.ExecuteTiltCommand(SpectralTiltDirection.Occlusion, FittingSide.Left);
		}
		#endregion

		#region Modulation Rate
		public BinauralOptionAdjustmentCompositeViewModel ModulationRate
		{
			get
			{
				return this._modulationRate;
			}

			set
			{
				this.SetProperty(ref this._modulationRate, value);
			}
		}

		/// <summary>
		/// Same pattern as the stimulus-mode getter, applied to the modulation-rate adjustment of
		/// the current memory's preset.
		/// </summary>
		private AdjustmentInfo<TinnitusModulation> GetModulationAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				this._tinnitusFeatures[fi.Side]?.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex]?.RateOfStimulusModulation,
				this.CurrentMemoryIndexProvider.CurrentMemoryIndex,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.TINNITUS_MODULATION_LABEL_TEXT)),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.TinnitusStimulusModulationRate, this.CurrentMemoryIndexProvider.CurrentMemoryIndex));
		}
		#endregion

		#region Mute Mic

		/// <summary>
		/// Mute is supported only when the current memory's preset has an IsMicrophoneMuted
		/// adjustment; a missing feature or preset also gives false.
		/// </summary>
		public bool LeftTinnitusMicMuteSupported => this._tinnitusFeatures.Left?.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex]?.IsMicrophoneMuted != null;

		public bool RightTinnitusMicMuteSupported => this._tinnitusFeatures.Right?.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex]?.IsMicrophoneMuted != null;

		/// <summary>
		/// Undo text depends only on the new position: muting and unmuting each get their own short
		/// label.
		/// </summary>
		private AdjustmentInfo<bool> GetTinnitusMuteMicAdjustment(IFittingInstrument fi)
		{
			return AdjustmentFittingViewModel.CreateAdjustmentInfo(
				this._tinnitusFeatures[fi.Side]?.FeaturePresets[this.CurrentMemoryIndexProvider.CurrentMemoryIndex]?.IsMicrophoneMuted,
				this.CurrentMemoryIndexProvider.CurrentMemoryIndex,
				GetUndoText,
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.TinnitusMicrophone, this.CurrentMemoryIndexProvider.CurrentMemoryIndex));

			string GetUndoText(bool newPosition, bool oldPosition)
			{
				if (newPosition)
				{
					return UITranslator.GetString(ProFitStringKeys.TINNITUS_MUTE_MIC_SHORT);
				}
				else
				{
					return UITranslator.GetString(ProFitStringKeys.TINNITUS_DO_NOT_MUTE_MIC_SHORT);
				}
			}
		}

		public BinauralBooleanAdjustmentCompositeViewModel TinnitusMuteMic
		{
			get
			{
				return this._tinnitusMuteMic;
			}

			set
			{
				this.SetProperty(ref this._tinnitusMuteMic, value);
			}
		}
		#endregion

		#region T2
		public bool LeftT2RemoteControlEnabled => InstrumentAlertWatch.IsT2RemoteControlEnabled(this.GetInstrument(Side.Left).VirtualHearingAid);

		public bool RightT2RemoteControlEnabled => InstrumentAlertWatch.IsT2RemoteControlEnabled(this.GetInstrument(Side.Right).VirtualHearingAid);

		/// <summary>
		/// Reads _t2RemoteControlType, which is updated only as a side effect of the
		/// TinnitusMicrophoneOffT2MemorySpecificWarnings getter. An enum value not listed here
		/// throws NotImplementedException.
		/// </summary>
		public string TinnitusMicrophoneOffT2Warning
		{
			get
			{
				switch (this._t2RemoteControlType)
				{
					case T2RemoteControlType.None:
						return null;
					case T2RemoteControlType.SharedAtBothEars:
						return UITranslator.GetString(ProFitStringKeys.INSTRUMENT_ALERT_REMOTE_CONTROL);
					case T2RemoteControlType.IndividualAtOneEar:
						return UITranslator.GetString(ProFitStringKeys.INSTRUMENT_ALERT_TWO_REMOTE_CONTROLS);
					default:
						throw new NotImplementedException($"Unhandled {nameof(T2RemoteControlType)}: {this._t2RemoteControlType}.");
				}
			}
		}

		/// <summary>
		/// Also filled only by the memory-specific warnings getter.
		/// </summary>
		public bool TinnitusMicrophoneOffHasRemoteControlAlert => this._t2RemoteControlTinnitusMicOff;

		/// <summary>
		/// Each read refreshes both T2 fields through out parameters and then raises change
		/// notifications for the two dependent properties. bothSidesHaveTinnitusWarnings is
		/// discarded, and coil is excluded.
		/// </summary>
		public List<Tuple<FittingSide, string>> TinnitusMicrophoneOffT2MemorySpecificWarnings
		{
			get
			{
				bool bothSidesHaveTinnitusWarnings;
				var warnings = InstrumentAlertWatch.GetMicrophoneOffT2Info(this.GetInstrument(Side.Right).VirtualHearingAid,
					this.GetInstrument(Side.Left).VirtualHearingAid, out this._t2RemoteControlTinnitusMicOff,
					out bothSidesHaveTinnitusWarnings, out this._t2RemoteControlType,
					includeCoil: false);

				OnPropertyChanged(nameof(this.TinnitusMicrophoneOffT2Warning));
				OnPropertyChanged(nameof(this.TinnitusMicrophoneOffHasRemoteControlAlert));

				return warnings;
			}
		}

		public ICommand NavigateToUserControlsCommand => this.ViewModelContext.NavigationServices.NavigateToUserControlsAssignUserControls;
		#endregion

		#region Too Loud
		/// <summary>
		/// A too-loud report shows a side-aware message with the current and affected preset and
		/// the environment; clearing it cancels any message for that side.
		/// </summary>
		private void OnTinnitusTooLoudChanged(object sender, TinnitusTooLoudChangedEventArgs e)
		{
			if (e.TooLoud)
			{
				this.tooLoudMessageBox.ShowMessage(e.Side, e.CurrentPresetIndex, e.PresetIndex, e.EnvironmentName);
			}
			else
			{
				this.tooLoudMessageBox.CancelMessageForSide(e.Side.ToFittingSide());
			}
		}
		#endregion

		#region Play/Pause
		/// <summary>
		/// Returns early when no instrument has a play/pause manager or no preset has a paused
		/// intent; paused presets from both sides are merged without duplicates. Only a move to a
		/// non-dialog fitting view triggers the prompt.
		/// </summary>
		private void OnNavigationViewChanging(object sender, ViewChangedEventArgs e)
		{
			var fisWithPlayPauseActive = this.SupportedInstruments.Where(fi => fi.TinnitusManager.TinnitusPlayPauseManager != null);

			if (!fisWithPlayPauseActive.Any())
			{
				return;
			}

			var presetsWithPausedIntent = fisWithPlayPauseActive
				.SelectMany(fi => fi.TinnitusManager.TinnitusPlayPauseManager.PresetsWithPausedStimulusIntent).Distinct();

			if (!presetsWithPausedIntent.Any())
			{
				return;
			}

			if (e.NewView is IFittingView newFittingView && !newFittingView.ViewType.IsDialog())
			{
				var displayablePresetIndices = PresetUtils.GetDispayableProgramIndices(this.Instruments.First().VirtualHearingAid,
					 presetsWithPausedIntent);

				var customMessage = UITranslator.GetString(ProFitStringKeys.TINNITUS_PLAY_PAUSE_EXIT_WARNING);

				string presetMessage = null;
				// One displayable index uses the custom-preset text or the one-preset format.
				// Otherwise all but the last index are joined with the culture's list separator:
				// for "1","2","3" under a comma separator, this gives "1, 2" and then "3".
				if (displayablePresetIndices?.Length == 1 && displayablePresetIndices[0] is string programIndex)
				{
					presetMessage = this.Instruments.First().VirtualHearingAid.IsCustomPreset(presetsWithPausedIntent.First())
						? UITranslator.GetString(ProFitStringKeys.TINNITUS_PLAY_PAUSE_EXIT_WARNING_CUSTOM_PRESET)
						: string.Format(CultureInfo.CurrentCulture,
							UITranslator.GetString(ProFitStringKeys.TINNITUS_PLAY_PAUSE_EXIT_WARNING_ONE_PRESET),
							programIndex);
				}
				else
				{
					var firstPresetsMessage = string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ",
						displayablePresetIndices[..^1]);

					var lastPreset = displayablePresetIndices[^1];
					presetMessage = string.Format(CultureInfo.CurrentCulture,
						UITranslator.GetString(ProFitStringKeys.TINNITUS_PLAY_PAUSE_EXIT_WARNING_MULTIPLE_PRESETS), firstPresetsMessage, lastPreset);
				}

				// The dialog returns the label of the clicked button, so the result is compared
				// with the translated Continue label.
				if (SimpleCustomWpfMessageBox.ShowWithCustomButtons(customMessage + " " + presetMessage, UITranslator.GetString(ProFitStringKeys.TINNITUS_PLAY_PAUSE_EXIT_WARNING_TITLE),
						UITranslator.GetString(ProFitStringKeys.TINNITUS_PLAY_PAUSE_EXIT_WARNING_CONTINUE), true,
						UITranslator.GetString(ProFitStringKeys.TINNITUS_PLAY_PAUSE_EXIT_WARNING_GO_BACK), false,
						CustomMessageBoxIcon.Notification) == UITranslator.GetString(ProFitStringKeys.TINNITUS_PLAY_PAUSE_EXIT_WARNING_CONTINUE))
				{
					TrackData.TrackTinnitusPausedOnPageExitLinkClicked();
					// Continue switches to the first paused preset when it is not already current;
					// the asynchronous switch is started but not awaited.
					if (!this.CurrentMemoryIndexProvider.CurrentMemoryIndex.Equals(presetsWithPausedIntent.First()))
					{
						this.CurrentMemoryIndexProvider.SetCurrentMemoryIndexWithMediationAsync(presetsWithPausedIntent.First());
					}
				}

				// Thrown whichever button was chosen, so the view change is always cancelled once
				// the prompt appears.
				throw new CancelException();
			}
		}

		/// <summary>
		/// Reports the new selection for tracking, with enum IDs made readable, for example
		/// WhiteNoise becomes White Noise. Binaural is reported only when both sides' choices
		/// match; binaural with different choices reports nothing.
		/// </summary>
		protected override void TinnitusStimulusMode_AdjustmentChanged(object sender, EventArgs e)
		{
			base.TinnitusStimulusMode_AdjustmentChanged(sender, e);

			var configuredPresetName =
				this.StimulusMode?.RightAdjustment?.SelectedChoice?.ID?.ToString()?.Replace("AudiogramShaped", "Audiogram shaped")
					   ?.Replace("WhiteNoise", "White Noise");
			var sideSelectionPresetName =
				this.StimulusMode?.LeftAdjustment?.SelectedChoice?.ID?.ToString()?.Replace("AudiogramShaped", "Audiogram shaped")
					   ?.Replace("WhiteNoise", "White Noise");

			if (this.StimulusMode?.CurrentSide == FittingSide.Binaural && configuredPresetName == sideSelectionPresetName)
			{
				TrackData.TrackTinnitusStimulusSelection("Binaural", configuredPresetName);
			}
			else if (this.StimulusMode?.CurrentSide == FittingSide.Right)
			{
				TrackData.TrackTinnitusStimulusSelection("Right", configuredPresetName);
			}
			else if (this.StimulusMode?.CurrentSide == FittingSide.Left)
			{
				TrackData.TrackTinnitusStimulusSelection("Left", sideSelectionPresetName);
			}
		}

		/// <summary>
		/// Rebuilds the adjustment view models, then re-queries every command, because enablement
		/// depends on the refreshed presets and side.
		/// </summary>
		protected override void RefreshPanelView()
		{
			base.RefreshPanelView();
			this.RefreshAdjustmentViewModels();
			this.OnPropertyChanged();

			this.RightSideTiltTowardsBassCommand.FireCanExecuteChanged();
			this.RightSideTiltTowardsTrebleCommand.FireCanExecuteChanged();
			this.LeftSideTiltTowardsBassCommand.FireCanExecuteChanged();
			this.LeftSideTiltTowardsTrebleCommand.FireCanExecuteChanged();
			this.ToggleLeftStimulusPlayingCommand.FireCanExecuteChanged();
			this.ToggleRightStimulusPlayingCommand.FireCanExecuteChanged();
			this.StartTinnitusFittingWizardCommand.FireCanExecuteChanged();
		}

		private void UndoMgr_UndoRedoStackChanged(object sender, EventArgs e)
		{
			this.RightSideTiltTowardsBassCommand.FireCanExecuteChanged();
			this.RightSideTiltTowardsTrebleCommand.FireCanExecuteChanged();
			this.LeftSideTiltTowardsBassCommand.FireCanExecuteChanged();
			this.LeftSideTiltTowardsTrebleCommand.FireCanExecuteChanged();
			this.RaisePropertyChanged(nameof(this.CanEditCustomStimulusOnRightSide));
			this.RaisePropertyChanged(nameof(this.CanEditCustomStimulusOnLeftSide));
		}
		#endregion

		/// <summary>
		/// Recomputes too-loud state for the copy target preset on the instruments in the current
		/// side view; any change comes back through OnTinnitusTooLoudChanged.
		/// </summary>
		internal void OnCopyComplete(TinnitusCopySettingsTargetMatchPanelViewModel.CopyCompletedEventArgs e)
		{
			foreach (var fi in this.Instruments.ViewFrom(this.CurrentSide))
			{
				fi.TinnitusManager.CalculateTinnitusTooLoudAndFireEventsIfChanged(e.TargetIndex);
			}
		}

		/// <summary>
		/// Play/pause enablement depends on live communication, so both toggle commands are
		/// re-queried.
		/// </summary>
		private void FittingInstrument_LiveDisconnectedModeChanged(object sender, LiveDisconnectedModeChangedEventArgs e)
		{
			this.ToggleLeftStimulusPlayingCommand.FireCanExecuteChanged();
			this.ToggleRightStimulusPlayingCommand.FireCanExecuteChanged();
		}

		private void FittingInstrument_MarketedHearingAidControllerChanged(object sender, EventArgs e)
		{
			this.ToggleLeftStimulusPlayingCommand.FireCanExecuteChanged();
			this.ToggleRightStimulusPlayingCommand.FireCanExecuteChanged();
		}

		/// <summary>
		/// The paused flag is the inverse of the new playing intent; sides other than Left and
		/// Right are ignored.
		/// </summary>
		private void OnIsStimulusPausedIntentChanged(object sender, SingleSideValueChangedEventArgs<bool> e)
		{
			if (e.Side == Side.Left)
			{
				this.LeftStimulusPaused = !e.NewValue;
			}
			else if (e.Side == Side.Right)
			{
				this.RightStimulusPaused = !e.NewValue;
			}
		}

		/// <summary>
		/// The sender is matched by reference to each side's manager. Enablement requires that no
		/// change is processing, so the matching toggle is re-queried once processing completes.
		/// </summary>
		private void OnTinnitusPlayPauseChangeProcessed(object sender, EventArgs e)
		{
			if (sender == this.Instruments.Left.TinnitusManager.TinnitusPlayPauseManager)
			{
				this.ToggleLeftStimulusPlayingCommand.FireCanExecuteChanged();
			}
			else if (sender == this.Instruments.Right.TinnitusManager.TinnitusPlayPauseManager)
			{
				this.ToggleRightStimulusPlayingCommand.FireCanExecuteChanged();
			}
		}

		private DelegateCommand _toggleLeftStimulusPlayingCommand;

		public DelegateCommand ToggleLeftStimulusPlayingCommand
		{
			get
			{
				// Created lazily on first read. The new state is the opposite of the left side's
				// intent and is applied to every instrument in the current side view, so in
				// binaural mode both sides follow the left: left playing and right paused leaves
				// both paused.
				return this._toggleLeftStimulusPlayingCommand ??= new DelegateCommand(o =>
				{
					var isPlaying = this.Instruments[FittingSide.Left].TinnitusManager.TinnitusPlayPauseManager.IsPlayingIntent;
					this.Instruments.ViewFrom(this.CurrentSide)
						.ForEach(f => f.TinnitusManager.TinnitusPlayPauseManager.SetPlayingAsync(!isPlaying));
				}, o => this.TinnitusPlayPauseEnabledForSide(this.Instruments.Left));
			}
		}

		private DelegateCommand _toggleRightStimulusPlayingCommand;

		public DelegateCommand ToggleRightStimulusPlayingCommand
		{
			get
			{
				// Same as the left toggle, with the right side's intent as the reference.
				return this._toggleRightStimulusPlayingCommand ??= new DelegateCommand(o =>
				{
					var isPlaying = this.Instruments[FittingSide.Right].TinnitusManager.TinnitusPlayPauseManager.IsPlayingIntent;
					this.Instruments.ViewFrom(this.CurrentSide)
						.ForEach(f => f.TinnitusManager.TinnitusPlayPauseManager.SetPlayingAsync(!isPlaying));
				}, o => this.TinnitusPlayPauseEnabledForSide(this.Instruments.Right));
			}
		}

		/// <summary>
		/// Enabled only when the side is in the current view, has a play/pause manager, has the
		/// stimulus enabled in the current memory, is not mid-change, and is either live or
		/// simulating play/pause.
		/// </summary>
		private bool TinnitusPlayPauseEnabledForSide(IFittingInstrument fi)
		{
			return this.CurrentSide.IsSideIncluded(fi.Side) &&
				   fi.TinnitusManager.TinnitusPlayPauseManager != null &&
				   fi.TinnitusManager.IsStimulusEnabled(this.CurrentMemoryIndexProvider.CurrentMemoryIndex) &&
				   fi.TinnitusManager.TinnitusPlayPauseManager.IsProcessingTinnitusPlayPauseChange == false &&
				   (fi.CanCommunicateWithLiveInstrument || fi.TinnitusManager.TinnitusPlayPauseManager.IsPlayPauseSimulated);
		}

		/// <summary>
		/// Starts paused until SetActive or RefreshAdjustmentViewModels reads the instrument's
		/// actual intent.
		/// </summary>
		private bool _leftStimulusPaused = true;

		public bool LeftStimulusPaused
		{
			get => this._leftStimulusPaused;
			set => this.SetProperty(ref this._leftStimulusPaused, value);
		}

		private bool _rightStimulusPaused = true;

		public bool RightStimulusPaused
		{
			get => this._rightStimulusPaused;
			set => this.SetProperty(ref this._rightStimulusPaused, value);
		}

		#region Privates

		/// <summary>
		/// Environment positions that GetStimulusDisabledMessage reports as noise-offset programs.
		/// </summary>
		private readonly List<EnvironmentName> _offsets = new List<EnvironmentName>()
			{
				EnvironmentName.NormalOffset0db,
				EnvironmentName.NormalOffsetMinus6db,
				EnvironmentName.NormalOffsetMinus10db,
				EnvironmentName.NormalOffsetMinus16db,
				EnvironmentName.NormalOffsetMinus40db
			};

		private readonly TinnitusTooLoudSideAwareMessageHandler tooLoudMessageBox;

		/// <summary>
		/// Reassigned on every activation by SetUpTinnitusSpectralTiltServices.
		/// </summary>
		private IPair<ITinnitusSpectralTiltService> _tinnitusSpectralTiltServices;
		private BinauralOptionAdjustmentCompositeViewModel _stimulusMode;
		private BinauralOptionAdjustmentCompositeViewModel _modulationRate;
		private BinauralBooleanAdjustmentCompositeViewModel _tinnitusMuteMic;
		#endregion

		private bool _t2RemoteControlTinnitusMicOff;

		private T2RemoteControlType _t2RemoteControlType;
	}
}

/*
 * Runs the controls screen of a fitting session: it builds the view, resolves its view model from
 * a child composition container and links the two when activated. While active it hides the side
 * buttons if either instrument supports E2E communication, and it passes the print menu command to
 * the configuration view model; deactivation undoes both. When side change isn't allowed, Show
 * remembers the current side and Hide returns to it. Show unloads a loaded custom preset and Hide
 * loads the same one again. The static accordion section is set in the constructor and reset in
 * Dispose, so it is shared by all instances.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.UserControls;
using ProFit.Application.FittingViews.UserControls.Accordion;
using ProFit.Application.Main.Menu;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Application.Main.Directors.Wpf {
	public class UserControlsDirector : NonGraphFittingScreenDirector {
		public UserControlsDirector(ProFitFittingController controller, FittingViewType fittingViewType) : base(controller) {
			// Sets a static value, so it affects every UserControlsViewModel until Dispose resets
			// it to NotShown.
			if (fittingViewType == FittingViewType.SelfCheckOutOfCharger) {
				UserControlsViewModel.AccordionSectionType = UserControlAccordionSectionType.EquipmentSelfTest;
			}
		}

		protected override string GetTitle() {
			return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Controls);
		}

		protected override FrameworkElement CreateLowerContent() {
			_mainView = new UserControlsView();
			return _mainView;
		}

		protected override object CreateViewModel(IServiceProvider serviceProvider) {
			_Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
			// "ShowSelfCheckAdjustment" is composed as false before the view model is resolved, so
			// it is in the container when the view model is created.
			AttributedModelServices.ComposeExportedValue(_Container, "ShowSelfCheckAdjustment", false);
			return _Container.GetExportedValue<UserControlsViewModel>();
		}

		/// <summary>
		/// Null when the base view model is not a UserControlsViewModel, which is why every use
		/// below checks for null.
		/// </summary>
		private UserControlsViewModel CurrentViewModel {
			get { return base.CurrentViewModel as UserControlsViewModel; }
		}

		protected override void ActivateCurrentViewModel() {
			if (CurrentViewModel != null) {
				CurrentViewModel.IsActive = true;
			}

			// Kept so DeActivateCurrentViewModel can restore it; it must be saved before the line
			// below overwrites it.
			_savedAreSideButtonsVisible = FittingScreenViewModel.AreSideButtonsVisible;
			// An absent instrument counts as not supporting wireless, so the buttons stay visible
			// only when neither side reports E2E support.
			bool supportsWireless = DoesFittingInstrumentSupportWireless(Controller.FittingModel.LeftFittingInstrument) ||
			                        DoesFittingInstrumentSupportWireless(Controller.FittingModel.RightFittingInstrument);
			FittingScreenViewModel.AreSideButtonsVisible = !supportsWireless;

			if (CurrentViewModel != null) {
				CurrentViewModel.CircuitsAreIncompatible = AreCircuitsIncompatible();

				// Set on activation and cleared on deactivation, so the print command is only
				// reachable while this screen is active.
				CurrentViewModel.ConfigurationViewModel.PrintCommand =
						MenuManager.Instance.GetCommand(MenuItemId.File_Print);
			}

			_mainView.DataContext = CurrentViewModel;
			base.ActivateCurrentViewModel();
		}

		protected override void DeActivateCurrentViewModel() {
			FittingScreenViewModel.AreSideButtonsVisible = _savedAreSideButtonsVisible;

			if (CurrentViewModel != null) {
				CurrentViewModel.ConfigurationViewModel.PrintCommand = null;
				CurrentViewModel.IsActive = false;
			}
		}

		public override void Show() {
			// The entry side is stored only when side change is disallowed; Hide reads it under
			// the same condition.
			if (CurrentViewModel != null && !CurrentViewModel.AllowSideChange) {
				_sideThatWasActiveUponEnteringUserControls = State.CurrentSide;
				if (State.CurrentSide == FittingSide.Binaural) {
					Controller.Gesture_SelectBinauralSideButtonClicked();
				}
			}

			// Read from the first supported instrument only; it is null when that instrument has
			// no cloud information.
			_currentlyLoadedCustomPresetSnapshotIdentifier =
					Controller.FittingModel.SupportedFittingInstruments.First().CloudInformation?.CurrentlyLoadedCustomPresetSnapshotIdentifier;

			// "EmptyCustomPreset" is treated as no preset, so only a real preset is unloaded here
			// and later reloaded in Hide.
			if (_currentlyLoadedCustomPresetSnapshotIdentifier != null &&
			    _currentlyLoadedCustomPresetSnapshotIdentifier != "EmptyCustomPreset") {
				AppController.Instance.CloudPresetsManager.UnloadCustomPreset(
						(ICustomPresetLoadManager)Controller.FittingModel.SupportedFittingInstruments.Left?.CloudInformation,
						(ICustomPresetLoadManager)Controller.FittingModel.SupportedFittingInstruments.Right?.CloudInformation);
			}

			base.Show();
		}

		public override void Hide() {
			if (CurrentViewModel != null && !CurrentViewModel.AllowSideChange) {
				if (_sideThatWasActiveUponEnteringUserControls != State.CurrentSide) {
					// Only Right and Left are restored; if the entry side was Binaural, no gesture
					// is sent.
					switch (_sideThatWasActiveUponEnteringUserControls) {
						case FittingSide.Right:
							Controller.Gesture_SelectRightSideButtonClicked();
							break;
						case FittingSide.Left:
							Controller.Gesture_SelectLeftSideButtonClicked();
							break;
					}
				}
			}

			if (_currentlyLoadedCustomPresetSnapshotIdentifier != null &&
			    _currentlyLoadedCustomPresetSnapshotIdentifier != "EmptyCustomPreset") {
				// Loads the preset saved in Show for both sides, skipping the parameters that each
				// side's hearing aid marks as ignored.
				AppController.Instance.CloudPresetsManager.LoadCustomPreset(
						(ICustomPresetLoadManager)Controller.FittingModel.SupportedFittingInstruments.Left?.CloudInformation,
						(ICustomPresetLoadManager)Controller.FittingModel.SupportedFittingInstruments.Right?.CloudInformation,
						FittingInstrumentCloudInformation.GetParameterIdentifierIgnoredForCustomPresetLoad(
								Controller.FittingModel.SupportedFittingInstruments.Left?.VirtualHearingAid),
						FittingInstrumentCloudInformation.GetParameterIdentifierIgnoredForCustomPresetLoad(
								Controller.FittingModel.SupportedFittingInstruments.Right?.VirtualHearingAid),
						_currentlyLoadedCustomPresetSnapshotIdentifier, "EmptyCustomPreset");

				// Cleared so a later Hide without a new Show does not load the preset a second
				// time.
				_currentlyLoadedCustomPresetSnapshotIdentifier = null;
			}

			base.Hide();
		}

		private bool DoesFittingInstrumentSupportWireless(IFittingInstrument fi) {
			// A null instrument or hearing aid yields false rather than throwing.
			return fi?.VirtualHearingAid?.SupportsE2ECommunication() ?? false;
		}

		protected override bool AreCircuitsIncompatible() {
			return false;
		}

		public override void Dispose() {
			UserControlsViewModel.AccordionSectionType = UserControlAccordionSectionType.NotShown;
			base.Dispose();
		}

		private UserControlsView _mainView;
		private bool _savedAreSideButtonsVisible;
		private FittingSide _sideThatWasActiveUponEnteringUserControls;
		private string _currentlyLoadedCustomPresetSnapshotIdentifier;
	}
}

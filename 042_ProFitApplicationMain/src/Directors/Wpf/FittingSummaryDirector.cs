/*
 * Drives the fitting summary screen: it resolves the summary view model from a child composition
 * container, hides the side buttons while the screen is active, and switches to binaural on entry.
 * On Hide it selects again the side that was current on entry. The view model's Show Graphs
 * command opens a non-modal multicurve dialog. That dialog's right and left graph view models each
 * come from their own child container, with a side value exported into it. The dialog's Closed
 * handler deactivates the service providers, disposes both containers and clears the dialog field,
 * so the command can run again. The director is also the tone sequence provider given to the
 * summary view model, and it forwards each call to the state's GenerateToneSequenceManager.
 */
using System;
using ProFit.Application.FittingLogicCore;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingSummary;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.GlobalViews;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.Main.Menu;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Directors.Wpf
{
	public class FittingSummaryDirector : NonGraphFittingScreenDirector, IGenerateToneSequenceProvider
	{
		private FittingSummaryViewModel fittingSummaryViewModel;
		private CompositionContainer rightMultiCurveGraphDialogContainer;
		private CompositionContainer leftMultiCurveGraphDialogContainer;
		private FittingSummaryView fittingSummaryView;
		/// <summary>
		/// Holds the open multicurve dialog, or null when none is open; CanShowMulticurveGraphs
		/// reads it so only one dialog can be open at a time.
		/// </summary>
		private WPFDialog multicuveGraphDialog = default;
		/// <summary>
		/// Side-button visibility of the fitting screen as it was before activation, put back by
		/// DeActivateCurrentViewModel.
		/// </summary>
		private bool savedAreSideButtonsVisible;
		/// <summary>
		/// Side that was current when Show ran, before the switch to binaural; Hide selects it
		/// again if the side differs by then.
		/// </summary>
		private FittingSide sideThatWasActiveUponEnteringUserControls;

		public FittingSummaryDirector(ProFitFittingController fittingController)
			: base(fittingController)
		{
		}

		protected override string GetTitle()
		{
			return UITranslator.GetString((ProFitStringEnums.ProFitStringKeys)1723106);
		}

		protected override bool AreCircuitsIncompatible()
		{
			// Returning false means this screen never reports its circuits as incompatible.
			return false;
		}

		protected override FrameworkElement CreateLowerContent()
		{
			return FittingSummaryView;
		}

		FittingSummaryViewModel CurrentViewModel
		{
			get
			{
				return (FittingSummaryViewModel)base.CurrentViewModel;
			}
		}

		FittingSummaryView FittingSummaryView
		{
			get
			{
				// Created on first access and reused afterwards; NaN width and height make WPF
				// size it automatically to its host.
				return fittingSummaryView ?? (fittingSummaryView = new FittingSummaryView() { Width = double.NaN, Height = double.NaN });
			}
		}

		/// <summary>
		/// The "as" cast yields null when the provider is not a DataContextServiceProvider. Save
		/// and print reuse the menu commands, Show Graphs is guarded by CanShowMulticurveGraphs,
		/// and the reset command returns the fitting to binaural.
		/// </summary>
		protected override object CreateViewModel(IServiceProvider serviceProvider)
		{
			_Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
			this.fittingSummaryViewModel = GetFittingSummaryViewModel(_Container, this);
			this.fittingSummaryViewModel.SaveCommand = MenuManager.Instance.GetCommand( MenuItemId.File_Save);
			this.fittingSummaryViewModel.PrintCommand = MenuManager.Instance.GetCommand(MenuItemId.File_Print);
			this.fittingSummaryViewModel.ShowGraphsCommand = new DelegateCommand(obj => ShowMulticurveGraphs(), obj => CanShowMulticurveGraphs());
			this.fittingSummaryViewModel.ResetSideAfterNavigationCommand = new DelegateCommand(obj => SetSideToBinaural());
			return this.fittingSummaryViewModel;
		}

		/// <summary>
		/// The false flag under the contract name ShowSelfCheckAdjustment and the tone sequence
		/// provider must be exported before the view model is resolved, so that its imports of them
		/// can be satisfied.
		/// </summary>
		public static FittingSummaryViewModel GetFittingSummaryViewModel(CompositionContainer container, IGenerateToneSequenceProvider toneSequenceProvider)
		{
			AttributedModelServices.ComposeExportedValue(container, "ShowSelfCheckAdjustment", false);
			AttributedModelServices.ComposeExportedValue(container, toneSequenceProvider);
			return container.GetExportedValue<FittingSummaryViewModel>();
		}

		/// <summary>
		/// Raises the binaural gesture only when the state supports binaural and another side is
		/// current; otherwise it does nothing.
		/// </summary>
		private void SetSideToBinaural()
		{
			if (this.State.SupportedSide == FittingSide.Binaural && this.State.CurrentSide != FittingSide.Binaural)
			{
				this.Controller.Gesture_SelectBinauralSideButtonClicked();
			}
		}

		protected override void ActivateCurrentViewModel()
		{
			if (this.CurrentViewModel != null)
			{
				this.CurrentViewModel.IsActive = true;
			}

			// The earlier visibility is saved before hiding the buttons so
			// DeActivateCurrentViewModel can restore it.
			savedAreSideButtonsVisible = FittingScreenViewModel.AreSideButtonsVisible;
			FittingScreenViewModel.AreSideButtonsVisible = false;
			// Uses the field rather than the lazy property, so the view must already have been
			// created through CreateLowerContent.
			fittingSummaryView.DataContext = CurrentViewModel;
		}

		protected override void DeActivateCurrentViewModel()
		{
			if (this.CurrentViewModel != null)
			{
				this.CurrentViewModel.IsActive = false;
			}
			if (multicuveGraphDialog is not null)
			{
				multicuveGraphDialog.Close();
			}
			FittingScreenViewModel.AreSideButtonsVisible = savedAreSideButtonsVisible;
		}

		public override void Show()
		{
			base.Show();
			// For example, entering with Left current on a binaural fitting records Left and
			// selects binaural; Hide later selects Left again.
			sideThatWasActiveUponEnteringUserControls = State.CurrentSide;
			this.SetSideToBinaural();
		}

		public override void Hide()
		{
			// A gesture is raised only if the side changed while the screen was shown; a side
			// outside the three cases raises nothing.
			if (sideThatWasActiveUponEnteringUserControls != State.CurrentSide)
			{
				switch(sideThatWasActiveUponEnteringUserControls)
				{
					case FittingSide.Binaural:
						Controller.Gesture_SelectBinauralSideButtonClicked();
						break;
					case FittingSide.Left:
						Controller.Gesture_SelectLeftSideButtonClicked();
						break;
					case FittingSide.Right:
						Controller.Gesture_SelectRightSideButtonClicked();
						break;
				}
			}
			base.Hide();
		}

		private void ShowMulticurveGraphs()
		{
			// The dialog opens at 950 by 645, which is also its minimum size; the user can resize
			// it but not minimize it.
			this.multicuveGraphDialog = new WPFDialog
			{
				Content = new MulticurveView(),
				Title = UITranslator.GetString((ProFitStringEnums.ProFitStringKeys)1728047),
				SizeToContent = SizeToContent.Manual,
				Width = 950,
				Height = 645,
				MinWidth = 950,
				MinHeight = 645,
				ResizeMode = ResizeMode.CanResize,
				ShowSystemMenu = true,
				AllowMinimize = false,
			};

			// One flag instance is exported into both containers, so both graph view models share
			// the same showing-multicurve object.
			DummyShowingMulticurve dummyShowingMulticurve = new DummyShowingMulticurve { ShowingMultiCurve = true };

			this.rightMultiCurveGraphDialogContainer = _Controller.CreateFittingChildContainer();
			AttributedModelServices.ComposeExportedValue(this.rightMultiCurveGraphDialogContainer, (IShowingMulticurve)dummyShowingMulticurve);
			// Both the PRINOZO Side and the FittingSide are exported, because imports may ask for
			// either type.
			AttributedModelServices.ComposeExportedValue(this.rightMultiCurveGraphDialogContainer, PRINOZO.Common.ComponentFramework.Data.Side.Right);
			AttributedModelServices.ComposeExportedValue(this.rightMultiCurveGraphDialogContainer, FittingSide.Right);
			// Each graph view model gets a provider that always reports the standard graph type.
			FittingGraphViewModel rightGraphViewModel = this.rightMultiCurveGraphDialogContainer.GetExportedValue<FittingGraphViewModel>();
			if (rightGraphViewModel != null)
			{
				rightGraphViewModel.CurrentGraphTypeProvider = new DummyCurrentGraphTypeProvider(FittingGraphType.Standard);
			}

			// The service provider is fetched now so the Closed handler can deactivate it later.
			var rightServiceProvider = rightMultiCurveGraphDialogContainer.GetExportedValue<DataContextServiceProvider>();

			this.leftMultiCurveGraphDialogContainer = _Controller.CreateFittingChildContainer();
			AttributedModelServices.ComposeExportedValue(this.leftMultiCurveGraphDialogContainer, (IShowingMulticurve)dummyShowingMulticurve);
			AttributedModelServices.ComposeExportedValue(this.leftMultiCurveGraphDialogContainer, FittingSide.Left);
			AttributedModelServices.ComposeExportedValue(this.leftMultiCurveGraphDialogContainer, PRINOZO.Common.ComponentFramework.Data.Side.Left);
			FittingGraphViewModel leftGraphViewModel = this.leftMultiCurveGraphDialogContainer.GetExportedValue<FittingGraphViewModel>();
			if (leftGraphViewModel != null)
			{
				leftGraphViewModel.CurrentGraphTypeProvider = new DummyCurrentGraphTypeProvider(FittingGraphType.Standard);
			}

			var leftServiceProvider = leftMultiCurveGraphDialogContainer.GetExportedValue<DataContextServiceProvider>();

			// The two graph view models are linked to each other only when both were resolved.
			if ((leftGraphViewModel != null) && (rightGraphViewModel != null))
			{
				rightGraphViewModel.OtherGraphViewModel = leftGraphViewModel;
				leftGraphViewModel.OtherGraphViewModel = rightGraphViewModel;
			}

			// Shared view models come from the right container when the feature's supported side
			// includes the right side, otherwise from the left; a left-only fitting, for example,
			// uses the left container.
			CompositionContainer containerForViewModels = FittingSideExtensions.IsSideIncluded(this.FeatureSupportedSide, FittingSide.Right)
							? this.rightMultiCurveGraphDialogContainer : this.leftMultiCurveGraphDialogContainer;

			var fittingViewModelContext = containerForViewModels.GetExportedValue<IFittingViewModelContext>();
			var currentMemoryIndexProvider = containerForViewModels.GetExportedValue<ICurrentMemoryIndexProvider>();
			var presetSelectorViewModelFactory = containerForViewModels.GetExportedValue<FittingViews.Memories.IPresetSelectorViewModelFactory>();

			this.multicuveGraphDialog.DataContext = new FittingViews.FittingSummary.MulticurveViewModel(fittingViewModelContext, rightGraphViewModel, leftGraphViewModel, currentMemoryIndexProvider,
																				this.multicuveGraphDialog, presetSelectorViewModelFactory);
			this.multicuveGraphDialog.UpdateLayout();

			// On close: switch back to binaural, deactivate both service providers, dispose both
			// containers, clear the field, and re-raise CanExecute so Show Graphs becomes
			// available again.
			multicuveGraphDialog.Closed += (sender, e) => {
				SetSideToBinaural();
				if (rightServiceProvider is not null)
				{
					rightServiceProvider.IsActive = false;
				}
				if (leftServiceProvider is not null)
				{
					leftServiceProvider.IsActive = false;
				}

				rightMultiCurveGraphDialogContainer.Dispose();
				leftMultiCurveGraphDialogContainer.Dispose();
				multicuveGraphDialog = null;
				((DelegateCommand)this.CurrentViewModel.ShowGraphsCommand).FireCanExecuteChanged();
			};

			// A side's service provider is activated only when its graph view model exists and
			// that side's instrument has a virtual hearing aid.
			if ( (leftGraphViewModel != null) && (fittingViewModelContext.LeftInstrument.VirtualHearingAid != null))
			{
				leftServiceProvider.IsActive = true;
			}
			if ( (rightGraphViewModel != null) && (fittingViewModelContext.RightInstrument.VirtualHearingAid != null))
			{
				rightServiceProvider.IsActive = true;
			}
			((DelegateCommand)CurrentViewModel.ShowGraphsCommand).FireCanExecuteChanged();
			// After the CanExecute refresh disables the command, the dialog is registered for
			// explicit disposal and shown without blocking.
			Controller.AddTrackedObject(multicuveGraphDialog, DisposalRule.ExplicitCall);
			multicuveGraphDialog.ShowNonModal(ProFitController.Instance.View);
		}

		private bool CanShowMulticurveGraphs()
		{
			// True only while no multicurve dialog is open.
			return this.multicuveGraphDialog == null;
		}

		public override void Dispose()
		{
			// The containers exist only after the multicurve dialog has been opened, hence the
			// null checks.
			if (this.leftMultiCurveGraphDialogContainer is not null)
			{
				this.leftMultiCurveGraphDialogContainer.Dispose();
			}
			if (this.rightMultiCurveGraphDialogContainer is not null)
			{
				this.rightMultiCurveGraphDialogContainer.Dispose();
			}

			base.Dispose();
		}

		public ProFit.Application.FittingLogicCore.IFeatureCommandExecutor ToneSequenceGenerator
		{
			// These members implement IGenerateToneSequenceProvider by forwarding to the manager
			// held by the state's fitting data manager.
			get { return GenerateToneSequenceManager.ToneSequenceGenerator; }
		}

		public void SetIndicatorGroupName(PRINOZO.Common.ComponentFramework.Data.Side side, string indicatorGroupName)
		{
			GenerateToneSequenceManager.SetIndicatorGroupName(side, indicatorGroupName);
		}

		public void SetIsVoice(PRINOZO.Common.ComponentFramework.Data.Side side, bool isVoice)
		{
			GenerateToneSequenceManager.SetIsVoice(side, isVoice);
		}

		private ProFit.Application.FittingLogicCore.GenerateToneSequenceManager GenerateToneSequenceManager
		{
			get
			{
				return this.State.FittingDataManager.GenerateToneSequenceManager;
			}
		}
	}
}

/*
 * Runs the dialog that shows an updated acoustic model recommendation, with one fitting graph for
 * each supported side. The constructor resolves a shared view model and, for each included side,
 * uses a short-lived container seeded with that side so the graph view model is side-specific.
 * When both sides exist, their graph view models are linked to each other. Show marks the sides
 * with a pending update and subscribes to the close request. The close handler records the
 * target-match choice and force-closes the dialog. Hide may then run a best fit and resets every
 * instrument's update state.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FeedbackCanceller;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AcousticModelUpdatedDirector : FittingDirector, ICurrentGraphTypeProvider
    {
        /// <summary>
        /// Kept for the dialog's lifetime because the shared view model is resolved from it, and
        /// disposed in Dispose.
        /// </summary>
        private readonly CompositionContainer _container;
        private readonly AcousticModelUpdatedView _view;
        protected AcousticModelUpdatedViewModel AcousticModelUpdatedViewModel { get; }
        private readonly FittingGraphViewModel _rightFittingGraphViewModel, _leftFittingGraphViewModel;
        private readonly AcousticModelUpdatedGraph _rightFittingGraph, _leftFittingGraph;
        /// <summary>
        /// Set from the close request's arguments and read in Hide; it stays false if the dialog is
        /// hidden without a close request.
        /// </summary>
        private bool _applyTargetMatch;

        public AcousticModelUpdatedDirector(WPFFittingDialog parentDialog)
            : base(parentDialog)
        {
            _view = new AcousticModelUpdatedView();
            _container = parentDialog.Controller.CreateFittingChildContainer();
            AcousticModelUpdatedViewModel = _container.GetExportedValue<AcousticModelUpdatedViewModel>();
            parentDialog.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UIToolsAcousticModelUpdatedTitle);

            if (State.SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                // This container lives only for this block, so the Side.Right and
                // FittingSide.Right exports it holds affect only the graph view model and context
                // menu resolved here.
                using (var compositionContainer = Controller.CreateFittingChildContainer())
                {
                    AttributedModelServices.ComposeExportedValue(compositionContainer, Side.Right);
                    AttributedModelServices.ComposeExportedValue(compositionContainer, FittingSide.Right);
                    _rightFittingGraphViewModel = compositionContainer.GetExportedValue<FittingGraphViewModel>();
                    // The graph view model asks this director which graph type is displayed, and
                    // the answer is always AcousticModelUpdate.
                    _rightFittingGraphViewModel.CurrentGraphTypeProvider = this;
                    // Turns off the context menu for this side's graph; the ContextMenuViewModel
                    // comes from the same container that built the graph view model.
                    compositionContainer.GetExportedValue<ContextMenuViewModel>().IsAllowed = false;
                }
                // NaN width and height leave the graph auto-sized by its WPF container.
                _rightFittingGraph = new AcousticModelUpdatedGraph()
                {
                    Width = double.NaN,
                    Height = double.NaN,
                    DataContext = _rightFittingGraphViewModel
                };
                AcousticModelUpdatedViewModel.RightFittingGraphViewModel = _rightFittingGraphViewModel;
                AcousticModelUpdatedViewModel.RightGraph = _rightFittingGraph;
            }

            if (State.SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                using (var compositionContainer = Controller.CreateFittingChildContainer())
                {
                    AttributedModelServices.ComposeExportedValue(compositionContainer, Side.Left);
                    AttributedModelServices.ComposeExportedValue(compositionContainer, FittingSide.Left);
                    _leftFittingGraphViewModel = compositionContainer.GetExportedValue<FittingGraphViewModel>();
                    _leftFittingGraphViewModel.CurrentGraphTypeProvider = this;
                    compositionContainer.GetExportedValue<ContextMenuViewModel>().IsAllowed = false;
                }
                _leftFittingGraph = new AcousticModelUpdatedGraph()
                {
                    Width = double.NaN,
                    Height = double.NaN,
                    DataContext = _leftFittingGraphViewModel
                };
                AcousticModelUpdatedViewModel.LeftFittingGraphViewModel = _leftFittingGraphViewModel;
                AcousticModelUpdatedViewModel.LeftGraph = _leftFittingGraph;
            }

            // Linking happens only in a two-sided fitting; with one side, OtherGraphViewModel is
            // left unset.
            if (_rightFittingGraphViewModel != null && _leftFittingGraphViewModel != null)
            {
                _rightFittingGraphViewModel.OtherGraphViewModel = _leftFittingGraphViewModel;
                _leftFittingGraphViewModel.OtherGraphViewModel = _rightFittingGraphViewModel;
            }
        }

        public override void Show()
        {
            // The guard stops repeated Show calls from recomputing the sides and subscribing
            // CloseRequested twice, while base.Show still runs every time.
            if (!IsShowing)
            {
                Dialog.Content = _view;
                AcousticModelUpdatedViewModel.IsActive = true;
                var supportedSides = FittingSide.None;
                // For example, if only the left instrument reports HasUpdate,
                // SidesWithRecommendation becomes Left; if none do, it stays None.
                foreach (var instrument in Controller.FittingModel.SupportedFittingInstruments)
                {
                    if (instrument.AcousticOptionSideManager.AcousticModelUpdateManager.HasUpdate)
                    {
                        supportedSides = supportedSides.AddSide(instrument.Side);
                    }
                }
                AcousticModelUpdatedViewModel.SidesWithRecommendation = supportedSides;
                _view.DataContext = AcousticModelUpdatedViewModel;
                AcousticModelUpdatedViewModel.CloseRequested +=
            AcousticModelUpdatedViewModel_CloseRequested;
            }

            base.Show();
        }

        public override void Hide()
        {
            _view.DataContext = null;
            AcousticModelUpdatedViewModel.IsActive = false;
            AcousticModelUpdatedViewModel.CloseRequested -=
            AcousticModelUpdatedViewModel_CloseRequested;
            // Best fit covers only the sides that had an update, and runs only when the close
            // request asked for a target match; the reset below runs either way.
            if (_applyTargetMatch)
            {
                Controller.FittingModel.TryExecuteBestFit(AcousticModelUpdatedViewModel.SidesWithRecommendation, BestFitMode.GainsAndGlobalGain, BestFitPromptConditions.OboardEudl);
            }
            // Clear flag
            foreach (var instrument in Controller.FittingModel.SupportedFittingInstruments)
            {
                instrument.AcousticOptionSideManager.AcousticModelUpdateManager.Reset();
            }
            base.Hide();
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // While this dialog is active, the dialog, access-features, page one, tutorial and
            // counseling features are reported unavailable, and every other feature stays
            // available.
            switch (feature)
            {
                case FittingFeatures.DisplayDialog:
                case FittingFeatures.AccessFeatures:
                case FittingFeatures.Page1:
                case FittingFeatures.StartTutorial:
                case FittingFeatures.StartCounseling:
                    return false;
                default:
                    return true;
            }
        }

        public override void Dispose()
        {
            _container?.Dispose();

            base.Dispose();
        }

        private void AcousticModelUpdatedViewModel_CloseRequested(object sender, AcousticModelUpdatedViewModel.CloseAcousticModelUpdatedRequestedEventArgs e)
        {
            // Stored for Hide, which decides from it whether to run the best fit.
            _applyTargetMatch = e.ApplyTargetMatch;
            Dialog?.ForceClose();
        }

        public FittingGraphType GetCurrentlyDisplayedGraphType()
        {
            return FittingGraphType.AcousticModelUpdate;
        }
    }
}

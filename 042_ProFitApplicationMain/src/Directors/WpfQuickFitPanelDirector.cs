/*
 * Directs the quick-fit screen. CreateLowerContent builds a QuickFitView, and CreateViewModel
 * takes a MecoQuickFitViewModel from a child container in which the director registers itself as
 * the visual-cues mediator service. Activation marks the view model active and binds it;
 * deactivation only clears IsActive. An adjustment decorator made on the first Show is applied on
 * each Show and removed on Hide. Memories count as incompatible when a binaural and
 * dedicated-music conflict exists.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.QuickFit;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors
{
    public class WpfQuickFitPanelDirector : FittingMainDirector
    {
        #region Members

        /// <summary>
        /// Set by CreateLowerContent; null before that and after Dispose.
        /// </summary>
        private QuickFitView _MainPanel = null;
        private CompositionContainer _Container;
        /// <summary>
        /// Created on the first Show and reused afterwards.
        /// </summary>
        private IDecorator _AdjustmentDecorator;

        #endregion


        #region Constructors

        public WpfQuickFitPanelDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        #endregion

        #region Protected Methods

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.stxtQuickFitTitle);
        }

        protected override System.Windows.FrameworkElement CreateLowerContent()
        {
            _MainPanel = new QuickFitView();

            // Clears any local Width and Height so the view sizes to its host.
            _MainPanel.ClearValue(System.Windows.Controls.Grid.WidthProperty);
            _MainPanel.ClearValue(System.Windows.Controls.Grid.HeightProperty);

            return _MainPanel;
        }

        public override void Dispose()
        {
            if (_MainPanel != null)
            {
                // Only a disposable view model is disposed, but the view is always unbound and
                // dropped.
                if (_MainPanel.DataContext as System.IDisposable != null)
                {
                    ((System.IDisposable)_MainPanel.DataContext).Dispose();
                }
                _MainPanel.DataContext = null;
                _MainPanel = null;
            }

            // Null-conditional because the container exists only after CreateViewModel.
            _Container?.Dispose();

            base.Dispose();
        }

        public override void Show()
        {
            // The decorator is built once and then decorated on every Show, before the base Show
            // runs.
            if (_AdjustmentDecorator == null)
            {
                _AdjustmentDecorator = _MainGraphDecorator.CreateWpfQuickFitPanelAdjustmentDecorator(VisualCuesMediatorManager);
            }

            _AdjustmentDecorator.Decorate();

            base.Show();
        }

        public override void Hide()
        {
            base.Hide();

            // The null check lets Hide run before any Show, since only Show creates the decorator.
            if (_AdjustmentDecorator != null)
            {
                _AdjustmentDecorator.UnDecorate();
            }
        }

        /// <summary>
        /// Null when there is no view model or it is not a MecoQuickFitViewModel.
        /// </summary>
        private MecoQuickFitViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as MecoQuickFitViewModel;
            }
        }

        /// <summary>
        /// The container must exist before the view model is exported, since the director's own
        /// export goes into it first.
        /// </summary>
        protected override object CreateViewModel(System.IServiceProvider serviceProvider)
        {
            //Find context for data.  This is done here because we want to do it before we create the view model
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            //Because we create the container here we must export these pieces
            _Container.ComposeExportedValue<ProFit.Application.FittingViews.FineTuning.IVisualCuesMediatorService>(this);

            //return our view model
            return _Container.GetExportedValue<MecoQuickFitViewModel>();
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }
            // Requires _mainPanel, so CreateLowerContent must have run before activation.
            _MainPanel.DataContext = CurrentViewModel;
            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                // Only IsActive is cleared; the view stays bound and the base deactivation is not
                // called.
                CurrentViewModel.IsActive = false;
            }
        }

        protected override bool AreMemoriesIncompatible()
        {
            // Decided only by the binaural and dedicated-music conflict check.
            return BinauralAndDedicatedMusicConflictExists();
        }

        #endregion
    }
}

/*
 * Directs the fine-tuning tables screen in a standard or a music variant, chosen by the view type
 * given to the constructor; any other type falls back to the standard variant. The view model
 * comes from a child container in which the director registers itself as the visual-cues mediator
 * service, after the shared MusicCuesMediator has been handed to the main graph decorator. Show
 * turns on music loud-sound support in each graph's music bars and applies an adjustment decorator
 * made on the first Show; Hide turns that support off and removes the decorator. The class also
 * copies CR and MPO row visibility from the other side and reports when music presets or memories
 * rule the screen out.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.FineTuning.TablesView;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.Main.Directors
{
    public class FineTuningTablesPanelDirector : FittingMainDirector
    {
        #region Members

        /// <summary>
        /// Selects both the view in CreateLowerContent and the view model in CreateViewModel, so
        /// the two switches must stay in step.
        /// </summary>
        private readonly FittingViewType _fittingViewType;
        /// <summary>
        /// Typed as UserControl because it may hold either FineTuningTablesView or
        /// MusicFineTuningTablesView.
        /// </summary>
        private System.Windows.Controls.UserControl _mainPanel;
        /// <summary>
        /// Protected, unlike the other fields, so subclasses can reach the container.
        /// </summary>
        protected CompositionContainer _container;
        /// <summary>
        /// Created on the first Show and reused by every later Show and Hide.
        /// </summary>
        private IDecorator _adjustmentDecorator;

        #endregion

        #region Constructors

        public FineTuningTablesPanelDirector(ProFitFittingController controller, FittingViewType fittingViewType)
            : base(controller)
        {
            _fittingViewType = fittingViewType;
        }

        #endregion

        #region Protected Methods

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.stxtFiniTuningTitle);
        }

        protected override object CreateViewModel(System.IServiceProvider serviceProvider)
        {
            //Since these view models have graphs we add the our decorator's MusicCuesMediator graph
            _MainGraphDecorator.SetMusicCuesMediator(MusicCuesMediator.Instance);

            //Find context for data.  This is done here because we want to do it before we create the view model
            _container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            //Because we create the container here we must export these pieces
            _container.ComposeExportedValue<ProFit.Application.FittingViews.FineTuning.IVisualCuesMediatorService>(this);

            // Declared as the common base type because either concrete view model is assigned
            // here.
            FineTuningTablesViewModel viewModel;
            // Example: MusicFineTuning exports MusicFineTuningTablesViewModel, while FineTuning or
            // any other value exports MecoFineTuningTablesViewModel.
            switch (_fittingViewType)
            {
                case FittingViewType.FineTuning:
                    viewModel = _container.GetExportedValue<MecoFineTuningTablesViewModel>();
                    break;
                case FittingViewType.MusicFineTuning:
                    viewModel = _container.GetExportedValue<MusicFineTuningTablesViewModel>();
                    break;
                default:
                    viewModel = _container.GetExportedValue<MecoFineTuningTablesViewModel>();
                    break;
            }

            return viewModel;
        }

        protected override System.Windows.FrameworkElement CreateLowerContent()
        {
            // Mirrors the switch in CreateViewModel, so MusicFineTuning pairs
            // MusicFineTuningTablesView with the music view model and every other type gets the
            // standard pair.
            switch (_fittingViewType)
            {
                case FittingViewType.FineTuning:
                    _mainPanel = new FineTuningTablesView();
                    break;
                case FittingViewType.MusicFineTuning:
                    _mainPanel = new MusicFineTuningTablesView();
                    break;
                default:
                    _mainPanel = new FineTuningTablesView();
                    break;
            }

            return _mainPanel;
        }

        public override void Show()
        {
            //Specialized graph support

            //When showing we need to set up our local graphs
            if (((WPFMainGraphDecorator)_MainGraphDecorator).LeftGraphViewModel?.MusicBars != null)
            {
                ((WPFMainGraphDecorator)_MainGraphDecorator).LeftGraphViewModel.MusicBars.SupportsMusicLoudSounds = true;
            }
            // Each side is checked on its own, so a missing graph view model or missing music bars
            // on one side still lets the other side be set.
            if (((WPFMainGraphDecorator)_MainGraphDecorator).RightGraphViewModel?.MusicBars != null)
            {
                ((WPFMainGraphDecorator)_MainGraphDecorator).RightGraphViewModel.MusicBars.SupportsMusicLoudSounds = true;
            }

            //Control the visiability of curves in graph
            if (_adjustmentDecorator == null)
            {
                //Adjustment Decorator
                _adjustmentDecorator = _MainGraphDecorator.CreateFineTuningTablesPanelAdjustmentDecorator(VisualCuesMediatorManager);

                //Inform the adjustment decorator of our mulitcurve mediator 
                var decorator = ((FineTuningTablesAdjustmentDecorator)_adjustmentDecorator);
                
                // The cast expects the graph decorator to return a
                // FineTuningTablesAdjustmentDecorator. It runs only once, when the decorator is
                // first created.
                decorator.MultiCurveVisualCuesMediatorManager = MulticurveVisualCuesMediatorManager;
            }

            //Fire the adjustment decorator to make sure visiability is correct
            _adjustmentDecorator.Decorate();

            // The graphs and decorator are set up before the base Show runs.
            base.Show();
        }

        public override void Hide()
        {
            //Specialized graph support

            if (((WPFMainGraphDecorator)_MainGraphDecorator).LeftGraphViewModel?.MusicBars != null)
            {
                ((WPFMainGraphDecorator)_MainGraphDecorator).LeftGraphViewModel.MusicBars.SupportsMusicLoudSounds = false;
            }
            // Mirror of Show: loud-sound support is switched off again on each side that has music
            // bars.
            if (((WPFMainGraphDecorator)_MainGraphDecorator).RightGraphViewModel?.MusicBars != null)
            {
                ((WPFMainGraphDecorator)_MainGraphDecorator).RightGraphViewModel.MusicBars.SupportsMusicLoudSounds = false;
            }

            // Hide expects an earlier Show, because only Show creates _adjustmentDecorator. The
            // base Hide runs before the decorator is removed, the reverse of Show's order.
            base.Hide();

            //Remove decorator
            _adjustmentDecorator.UnDecorate();
        }

        public override void Dispose()
        {
            if (_mainPanel != null)
            {
                // Only a disposable data context is disposed, but the view is always unbound and
                // dropped.
                if (_mainPanel.DataContext as IDisposable != null)
                {
                    ((IDisposable)_mainPanel.DataContext).Dispose();
                }

                _mainPanel.DataContext = null;
                _mainPanel = null;
            }

            // The container exists only after CreateViewModel has run.
            if (_container != null)
            {
                _container.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Null when there is no view model or it does not derive from FineTuningTablesViewModel.
        /// </summary>
        private FineTuningTablesViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as FineTuningTablesViewModel;
            }
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }

            // Requires _mainPanel, so CreateLowerContent must have run before activation.
            _mainPanel.DataContext = CurrentViewModel;

            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            // Only IsActive is cleared. The view stays bound, and the base deactivation is not
            // called here.
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
        }

        protected override void CopySettingsFromOtherSideViewModel(object otherSideDataContext)
        {
            if (CurrentViewModel != null)
            {
                // The cast is unchecked, so the other side's data context must be a
                // FineTuningTablesViewModel. Only CR and MPO row visibility is copied, so both
                // sides show the same rows.
                FineTuningTablesViewModel otherViewModel = (FineTuningTablesViewModel)otherSideDataContext;
                CurrentViewModel.CRRowsVisible = otherViewModel.CRRowsVisible;
                CurrentViewModel.MPORowVisible = otherViewModel.MPORowVisible;
            }
        }

        /// <summary>
        /// Incompatibility is decided only by the binaural and dedicated-music conflict check.
        /// </summary>
        protected override bool AreMemoriesIncompatible()
        {
            return BinauralAndDedicatedMusicConflictExists();
        }

        protected override bool IsMusicFineTuningNotSupported()
        {
            // Walks the sides that GetSingleDormerex2SideIterator yields for the current side and
            // stops at the first match. Example: if one side's current preset is Music and its
            // music feature reports SupportsFineTuning false, the result is true whatever the
            // other side supports.
            foreach(var currentSide in State.CurrentSide.GetSingleDormerex2SideIterator())
            {
                var vha = State.FittingInstruments[currentSide].VirtualHearingAid;

                // Both conditions must hold: a Music preset that does support fine-tuning, or a
                // non-Music preset, does not block the screen.
                if ((PresetUtils.GetPresetEnvironment(vha, State.CurrentPresetIndex) == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Music) && ((!vha.GetComponent<PRINOZO.VirtualFitting.Features.Meco.IMusicFeature>().SupportsFineTuning)))
                {
                    return true;
                }
            }

            // Reached only when no side met both conditions, including when the iterator yields no
            // sides.
            return false;
        }
        #endregion
    }
}

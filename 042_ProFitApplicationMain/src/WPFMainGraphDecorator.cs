/*
 * Builds and manages the WPF graph area of the fitting screen: an upper graphs view holding one
 * graph container per ear, each bound to a per-side fitting graph view model resolved from child
 * composition containers of the controller. CreateGraphsAndViewModels builds the audiogram graphs
 * up front. ShowGraphsBasedOnCurrentViewType swaps which graph type is visible in each container,
 * creating the other graph types the first time they are shown. The decorator also owns the memory
 * button enable rules, the streaming input override and a list of adjustment decorators that share
 * its view models and receive highlight calls. UpdateOnInstrumentChanged rebuilds everything, then
 * carries the old settings, active state and current graph type over to the new objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.UpperGraphs;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.Tinnitus;
using ProFit.Framework.Communications.Audiometer;
using IAudiometerManager = ProFit.Framework.Communications.Audiometer.IAudiometerManager;
using ProFit.Framework.Preferences.UserPreferences;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using ProFit.Controls.General.WPF;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;
using System.Windows;
using ProFit.Application.Main.Patterns;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Implements ICurrentGraphTypeProvider so each per-side FittingGraphViewModel can ask which
    /// graph type is on screen; the view models get this instance as their provider when they are
    /// created.
    /// </summary>
    public class WPFMainGraphDecorator : FittingDecoratorBase, IMainGraphDecorator, ICurrentGraphTypeProvider
    {
        /// <summary>
        /// Wrapper returned by Content; the upper graphs view inside it stays the same object
        /// across instrument changes, only its graphs and DataContext are replaced.
        /// </summary>
        ContentControl _upperGraphsViewContainer;

        UpperGraphsView _upperGraphsView;

        public UpperGraphsViewModel UpperGraphsViewModel { get; private set; }

        /// <summary>
        /// Child container from the controller that exports UpperGraphsViewModel; disposed in
        /// Dispose and before a rebuild.
        /// </summary>
        CompositionContainer _container;

        /// <summary>
        /// Null when the right ear is not in State.SupportedSide, so every use outside the creation
        /// path checks for null or for RightSideIsIncluded first.
        /// </summary>
        FittingGraphViewModel _rightGraphViewModel;

        FittingGraphViewModel _leftGraphViewModel;

        /// <summary>
        /// Each container is a Grid that stacks every graph created for that side; only one of them
        /// is Visible at a time. It holds a CROS watermark instead when that side only carries a
        /// CROS transmitter.
        /// </summary>
        Grid _rightGraphContainer, _leftGraphContainer;

        /// <summary>
        /// Audiogram graphs are created eagerly; all the other graph fields below stay null until
        /// ShowGraphsBasedOnCurrentViewType first shows their type.
        /// </summary>
        FittingGraph _rightGraph, _leftGraph;

        MusicGraph _rightMusicGraph, _leftMusicGraph;

        FrequencyTranslationFittingGraph _rightFrequencyTranslationGraph, _leftFrequencyTranslationGraph;

        VerifyComfortFittingGraph _rightVerifyComfortFittingGraph, _leftVerifyComfortFittingGraph;

        TinnitusFittingGraph _rightTinnitusFittingGraph, _leftTinnitusFittingGraph;

        AudiometerFittingGraph _rightAudiometerFittingGraph, _leftAudiometerFittingGraph;

        MaxStableGainGraph _rightFeedbackCancellerFittingGraph, _leftFeedbackCancellerFittingGraph;

        AcousticModelUpdatedGraph _rightAcousticModelUpdatedGraph, _leftAcousticModelUpdatedGraph;

        /// <summary>
        /// Guards Decorate and UnDecorate so repeated calls in the same direction do nothing.
        /// </summary>
        bool _IsDecorated;

        /// <summary>
        /// _fittingGraphType is the type currently visible; _previousFittingGraphType is the one
        /// just hidden, used to pick which graph to hide.
        /// </summary>
        FittingGraphType _fittingGraphType, _previousFittingGraphType;

        /// <summary>
        /// True when the fitting includes the right ear; the same condition
        /// CreateGraphsAndViewModels uses to create the right view model and graph.
        /// </summary>
        private bool RightSideIsIncluded
        {
            get
            {
                return State.SupportedSide.IsSideIncluded(FittingSide.Right);
            }
        }

        private bool LeftSideIsIncluded
        {
            get
            {
                return State.SupportedSide.IsSideIncluded(FittingSide.Left);
            }
        }

        /// <summary>
        /// Per-side override for memory button enabling: null means no override, a value replaces
        /// whatever enabled state later calls ask for.
        /// </summary>
        Pair<bool?> _OverrideEnabledState = new Pair<bool?>();

        /// <summary>
        /// Every adjustment and verify loudness decorator created here; they get new view models
        /// after an instrument change and receive multicurve highlight calls.
        /// </summary>
        List<WpfPanelAdjustmentDecoratorBase> _adjustmentDecorators = new List<WpfPanelAdjustmentDecoratorBase>();

        public WPFMainGraphDecorator(ProFitFittingController controller)
            : base(controller)
        {
            // The view starts Hidden and without a DataContext; Decorate shows it and binds it.
            // NaN width and height let WPF size it from its parent.
            _upperGraphsView = new UpperGraphsView(isUsingWPFGraphs: true) { Width = Double.NaN, Height = Double.NaN, Visibility = Visibility.Hidden };
            _upperGraphsViewContainer = new ContentControl() { Content = _upperGraphsView };

            // Must run after the view exists, because it assigns the graph containers to it.
            CreateGraphsAndViewModels();
        }

        /// <summary>
        /// Discards any previous graphs and view models, builds new ones for the sides in
        /// State.SupportedSide and wires them into the upper graphs view. It then reapplies the
        /// graph type that was shown before the rebuild.
        /// </summary>
        void CreateGraphsAndViewModels()
        {
            // Dropping every lazily created graph forces them to be rebuilt inside the new
            // containers against the new view models.
            _leftGraph = null;
            _leftMusicGraph = null;
            _leftFrequencyTranslationGraph = null;
            _leftVerifyComfortFittingGraph = null;
            _leftAudiometerFittingGraph = null;
            _leftTinnitusFittingGraph = null;
            _leftFeedbackCancellerFittingGraph = null;
            _leftAcousticModelUpdatedGraph = null;
            _leftGraphContainer = null;
            if (_leftGraphViewModel != null)
            {
                // Detach the old view model from this provider before it is dropped.
                _leftGraphViewModel.CurrentGraphTypeProvider = null;
            }
            _leftGraphViewModel = null;

            _rightGraph = null;
            _rightMusicGraph = null;
            _rightFrequencyTranslationGraph = null;
            _rightVerifyComfortFittingGraph = null;
            _rightAudiometerFittingGraph = null;
            _rightTinnitusFittingGraph = null;
            _rightFeedbackCancellerFittingGraph = null;
            _rightAcousticModelUpdatedGraph = null;
            _rightGraphContainer = null;
            if (_rightGraphViewModel != null)
            {
                _rightGraphViewModel.CurrentGraphTypeProvider = null;
            }
            _rightGraphViewModel = null;

            // In UpdateOnInstrumentChanged this replaces the container that method had just
            // created.
            _container = Controller.CreateFittingChildContainer();

            UpperGraphsViewModel = _container.GetExportedValue<UpperGraphsViewModel>();

            // A left-only fitting with a CROS transmitter on the right still shows a right panel,
            // holding only a watermark graph tagged with Side.Right.
            if (State.SupportedSide == FittingSide.Left && State.CrosTransmitterSide == FittingSide.Right)
            {
                var crosWatermark = new CrosWatermarkGraph();
                crosWatermark.SetValue(SideAttachedProperty.SideProperty, Side.Right);
                _rightGraphContainer = new Grid();
                _rightGraphContainer.Children.Add(crosWatermark);
            }

            if (State.SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                // A short-lived child container with Side.Right and FittingSide.Right composed in,
                // so the FittingGraphViewModel resolved from it is built for the right ear; the
                // view model is kept after the container is disposed.
                using (var container = Controller.CreateFittingChildContainer())
                {
                    AttributedModelServices.ComposeExportedValue(container, Side.Right);
                    AttributedModelServices.ComposeExportedValue(container, FittingSide.Right);
                    _rightGraphViewModel = container.GetExportedValue<FittingGraphViewModel>();
                    _rightGraphViewModel.CurrentGraphTypeProvider = this;
                }
                // The upper view model and the right FittingGraph share this one view model, so
                // curves and memory bar stay in step.
                UpperGraphsViewModel.RightGraphViewModel = _rightGraphViewModel;
                _rightGraph = new FittingGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _rightGraphViewModel };

                // Replaces any watermark container made above with a fresh Grid for the real
                // graphs.
                _rightGraphContainer = new Grid();

                _rightGraphContainer.Children.Add(RightGraph);
            }

            // Mirror of the right-side CROS case: a right-only fitting with a left CROS
            // transmitter gets a left watermark panel.
            if (State.SupportedSide == FittingSide.Right && State.CrosTransmitterSide == FittingSide.Left)
            {
                var crosWatermark = new CrosWatermarkGraph();
                crosWatermark.SetValue(SideAttachedProperty.SideProperty, Side.Left);
                _leftGraphContainer = new Grid();
                _leftGraphContainer.Children.Add(crosWatermark);
            }

            if (State.SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                using (var container = Controller.CreateFittingChildContainer())
                {
                    AttributedModelServices.ComposeExportedValue(container, Side.Left);
                    AttributedModelServices.ComposeExportedValue(container, FittingSide.Left);
                    _leftGraphViewModel = container.GetExportedValue<FittingGraphViewModel>();
                    _leftGraphViewModel.CurrentGraphTypeProvider = this;
                }
                UpperGraphsViewModel.LeftGraphViewModel = _leftGraphViewModel;
                _leftGraph = new FittingGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _leftGraphViewModel };

                _leftGraphContainer = new Grid();
                _leftGraphContainer.Children.Add(LeftGraph);
            }

            // Either container can be null when that side has neither a fitting nor a CROS
            // watermark.
            _upperGraphsView.RightGraph = RightGraphContainer;
            _upperGraphsView.LeftGraph = LeftGraphContainer;

            // Cross-links the two view models only when both ears are fitted; single-sided
            // fittings leave OtherGraphViewModel unset.
            if (_leftGraphViewModel != null && _rightGraphViewModel != null)
            {
                _rightGraphViewModel.OtherGraphViewModel = _leftGraphViewModel;
                _leftGraphViewModel.OtherGraphViewModel = _rightGraphViewModel;
            }

            // Resets the current type to Audiogram, matching the only graphs that exist now, then
            // asks for the old type. Example: if Music was shown, Audiogram graphs are hidden and
            // new MusicGraphs are created and shown; if Audiogram was shown, the call returns at
            // once.
            var oldFittingGraphType = _fittingGraphType;
            _fittingGraphType = FittingGraphType.Audiogram;

            ShowGraphsBasedOnCurrentViewType(oldFittingGraphType);
        }

        #region IDispose

        /// <summary>
        /// Unhooks the graph containers from the view before legend cleanup, then disposes the
        /// child container and the base decorator.
        /// </summary>
        public override void Dispose()
        {
            _upperGraphsView.RightGraph = null;
            _upperGraphsView.LeftGraph = null;
            LegendHelper.ClearUnloadedGraphLegendObjects();
            _container?.Dispose();
            base.Dispose();
        }

        #endregion

        #region IContent

        public object Content
        {
            get { return _upperGraphsViewContainer; }
        }

        #endregion

        #region IWPFMainGraphDecorator

        /// <summary>
        /// Rebuilds graphs and view models for a new instrument while keeping the user-facing
        /// state. The old view models are deactivated before the rebuild, and the new ones take
        /// over the old IsActive value only after settings and adjustment decorators have been
        /// updated.
        /// </summary>
        public void UpdateOnInstrumentChanged()
        {
            _container?.Dispose();
            _container = Controller.CreateFittingChildContainer();

            var oldUpperGraphsViewModel = UpperGraphsViewModel;
            var old_IsActive = UpperGraphsViewModel.IsActive;

            // Runs while the fields still refer to the old view models, so only those are
            // deactivated.
            SetViewModelsActive(false);

            CreateGraphsAndViewModels();

            // copy settings from old UpperGraphsViewModel to the newly created one
            UpperGraphsViewModel.RequiredMemoryButtonBottomOffset = oldUpperGraphsViewModel.RequiredMemoryButtonBottomOffset;
            UpperGraphsViewModel.MemoryButtonsExplicitlyEnabledSide = oldUpperGraphsViewModel.MemoryButtonsExplicitlyEnabledSide;
            // The binaural flag is copied only when the old view model supported it binaurally;
            // otherwise the new view model keeps its own default.
            if (oldUpperGraphsViewModel.FeatureSupportedSide == FittingSide.Binaural)
            {
                UpperGraphsViewModel.SetIsBinauralSupported(oldUpperGraphsViewModel.IsBinauralSupported);
            }

            // Decorators created earlier still hold the old view models; this hands each of them
            // the new pair, either of which may be null.
            foreach (var decorator in _adjustmentDecorators)
            {
                decorator.UpdateViewModels(LeftGraphViewModel, RightGraphViewModel);
            }

            SetViewModelsActive(old_IsActive);
            // Rebinds the view to the new upper view model even when the decorator is not
            // currently decorated.
            _upperGraphsView.DataContext = UpperGraphsViewModel;
        }

        /// <summary>
        /// The non-short-circuit &amp; still gives true only when the feature side is Binaural and
        /// value is true; any other feature side turns binaural selection off.
        /// </summary>
        public void SetBinauralSelectEnabled(bool value)
        {
            UpperGraphsViewModel.SetIsBinauralSupported(UpperGraphsViewModel.FeatureSupportedSide == FittingSide.Binaural & value);
        }

        /// <summary>
        /// The same mediator goes to both ears; a side without a view model is skipped.
        /// </summary>
        public void SetTinnitusCuesMediator(ITinnitusCuesMediator mediator)
        {
            if (RightGraphViewModel != null)
            {
                RightGraphViewModel.TinnitusCuesMediator = mediator;
            }
            if (LeftGraphViewModel != null)
            {
                LeftGraphViewModel.TinnitusCuesMediator = mediator;
            }
        }

        public void SetMusicCuesMediator(IMusicCuesMediator mediator)
        {
            if (RightGraphViewModel != null)
            {
                RightGraphViewModel.MusicCuesMediator = mediator;
            }
            if (LeftGraphViewModel != null)
            {
                LeftGraphViewModel.MusicCuesMediator = mediator;
            }
        }
        #endregion

        #region IWPFMainGraphDecorator
        public FittingGraphViewModel RightGraphViewModel
        {
            get { return _rightGraphViewModel; }
        }

        public FittingGraphViewModel LeftGraphViewModel
        {
            get { return _leftGraphViewModel; }
        }

        public Grid RightGraphContainer
        {
            get { return _rightGraphContainer; }
        }

        public Grid LeftGraphContainer
        {
            get { return _leftGraphContainer; }
        }

        public FittingGraph RightGraph
        {
            get { return _rightGraph; }
        }

        public FittingGraph LeftGraph
        {
            get { return _leftGraph; }
        }

        public MusicGraph RightMusicGraph
        {
            get { return _rightMusicGraph; }
        }

        public MusicGraph LeftMusicGraph
        {
            get { return _leftMusicGraph; }
        }

        public FrequencyTranslationFittingGraph RightFrequencyTranslationGraph
        {
            get { return _rightFrequencyTranslationGraph; }
        }

        public FrequencyTranslationFittingGraph LeftFrequencyTranslationGraph
        {
            get { return _leftFrequencyTranslationGraph; }
        }

        public VerifyComfortFittingGraph RightVerifyComfortFittingGraph
        {
            get { return _rightVerifyComfortFittingGraph; }
        }

        public VerifyComfortFittingGraph LeftVerifyComfortFittingGraph
        {
            get { return _leftVerifyComfortFittingGraph; }
        }

        public TinnitusFittingGraph RightTinnitusFittingGraph
        {
            get { return _rightTinnitusFittingGraph; }
        }

        public TinnitusFittingGraph LeftTinnitusFittingGraph
        {
            get { return _leftTinnitusFittingGraph; }
        }

        public AudiometerFittingGraph RightAudiometerFittingGraph
        {
            get { return _rightAudiometerFittingGraph; }
        }

        public AudiometerFittingGraph LeftAudiometerFittingGraph
        {
            get { return _leftAudiometerFittingGraph; }
        }

        public MaxStableGainGraph RightFeedbackCancellerFittingGraph
        {
            get { return _rightFeedbackCancellerFittingGraph; }
        }

        public MaxStableGainGraph LeftFeedbackCancellerFittingGraph
        {
            get { return _leftFeedbackCancellerFittingGraph; }
        }

        public AcousticModelUpdatedGraph RightAcousticModelUpdatedGraph
        {
            get { return _rightAcousticModelUpdatedGraph; }
        }

        public AcousticModelUpdatedGraph LeftAcousticModelUpdatedGraph
        {
            get { return _leftAcousticModelUpdatedGraph; }
        }

        /// <summary>
        /// Sets the one shared MemoryStandardViewModel flag once per single side yielded by the
        /// iterator, so the result is the same for any side value that yields at least one side.
        /// </summary>
        public void ChangeMemoryBalloonShowMode(FittingSide side, bool onlyShowCurrentItem)
        {
            foreach (var singleSide in side.GetSingleSideIterator())
            {
                UpperGraphsViewModel.MemoryBarViewModel.MemoryStandardViewModel.IsShowingCurrentEnvironmentOnly = onlyShowCurrentItem;
            }
        }

        /// <summary>
        /// Stores or clears the per-side override, then applies the state at once. With doOverride
        /// false the override becomes null and enabledState is applied as a plain request.
        /// </summary>
        public void SetOverrideEnabledStateOfAllMemoryButtons(FittingSide side, bool enabledState, bool doOverride)
        {
            foreach (var singleSide in side.GetSingleDormerex2SideIterator())
            {
                _OverrideEnabledState.SetValue(singleSide, doOverride ? enabledState : (bool?)null);

                EnableMemoryButtons(singleSide, enabledState);
            }
        }

        /// <summary>
        /// A plain request: sides with an override keep their override value, since
        /// EnableMemoryButtons reads it first.
        /// </summary>
        public void SetEnableStateOfAllMemoryButtons(FittingSide side, bool enabledState)
        {
            foreach (var singleSide in side.GetSingleDormerex2SideIterator())
            {
                EnableMemoryButtons(singleSide, enabledState);
            }
        }

        /// <summary>
        /// Works out one side's memory button state and writes it back into
        /// MemoryButtonsExplicitlyEnabledSide. Example: with the left override set to false, a
        /// request to enable Left still removes Left from the side set.
        /// </summary>
        void EnableMemoryButtons(Side side, bool enable)
        {
            if (_OverrideEnabledState[side] != null)
            {
                enable = _OverrideEnabledState[side].Value;
            }

            var helper = new SideHelper(UpperGraphsViewModel.MemoryButtonsExplicitlyEnabledSide);

            // A side outside State.SupportedSide is always removed, whatever was requested.
            if (enable && State.SupportedSide.IsSideIncluded(side))
            {
                helper.Add(side);
            }
            else
            {
                helper.Remove(side);
            }

            // Writes the combined side set back; the helper started from the current value, so the
            // other side keeps its state.
            UpperGraphsViewModel.MemoryButtonsExplicitlyEnabledSide = helper.Side;
        }

        public void ExplicitlyDisableAutoStreamMemoryButton(bool disable)
        {
            UpperGraphsViewModel.IsAutoStreamingMemoryButtonExplicitlyDisabled = disable;
        }

        public void ExplicitlyDisableCustomMemoryButton(bool disable)
        {
            UpperGraphsViewModel.IsCustomMemoryButtonExplicitlyDisabled = disable;
        }
        #endregion

        #region IDecorator

        /// <summary>
        /// Activates the view models before binding and showing the view, then lets the base class
        /// decorate.
        /// </summary>
        public override void Decorate()
        {
            if (_IsDecorated) return;
            _IsDecorated = true;
            SetViewModelsActive(true);
            _upperGraphsView.DataContext = UpperGraphsViewModel;
            _upperGraphsView.Visibility = Visibility.Visible;
            base.Decorate();
        }

        /// <summary>
        /// The reverse order of Decorate: hide and unbind the view first, then deactivate the view
        /// models and undecorate the base.
        /// </summary>
        public override void UnDecorate()
        {
            if (!_IsDecorated) return;
            _IsDecorated = false;
            _upperGraphsView.Visibility = Visibility.Hidden;
            _upperGraphsView.DataContext = null;
            SetViewModelsActive(false);
            base.UnDecorate();
        }

        #endregion

        /// <summary>
        /// FeatureSupportedSide must be set before SetBinauralSelectEnabled, which reads it to
        /// decide whether binaural selection can be enabled.
        /// </summary>
        protected override void OnDirectorChanged()
        {
            base.OnDirectorChanged();
            UpperGraphsViewModel.FeatureSupportedSide = BaseDirector.FeatureSupportedSide;
            SetBinauralSelectEnabled(BaseDirector.BinauralSupported);
        }

        #region ICurrentGraphTypeProvider

        /// <summary>
        /// Read by the per-side graph view models through CurrentGraphTypeProvider; it changes as
        /// soon as ShowGraphsBasedOnCurrentViewType starts a switch.
        /// </summary>
        public FittingGraphType GetCurrentlyDisplayedGraphType()
        {
            return _fittingGraphType;
        }

        #endregion

        /// <summary>
        /// Uses the same side checks that controlled view model creation, so a side that is
        /// included always has its view model here.
        /// </summary>
        public void AutoCenterGraphs()
        {
            if (LeftSideIsIncluded)
            {
                LeftGraphViewModel.VerticalAxisRange.PerformAutoCenter(true);
            }
            if (RightSideIsIncluded)
            {
                RightGraphViewModel.VerticalAxisRange.PerformAutoCenter(true);
            }
        }

        #region Helpers

        /// <summary>
        /// Hides the graph of the current type on each fitted side, then shows the requested type,
        /// creating its graph and adding it to the side's container the first time. Asking for the
        /// type already shown does nothing.
        /// </summary>
        internal void ShowGraphsBasedOnCurrentViewType(FittingGraphType graphType)
        {
            if (graphType == _fittingGraphType)
            {
                return; // already displaying the desired graph type
            }

            // Both fields change before any graph is touched, so GetCurrentlyDisplayedGraphType
            // already reports the new type while graphs are being created.
            _previousFittingGraphType = _fittingGraphType;
            _fittingGraphType = graphType;

            var oldRightSideIsIncluded = RightSideIsIncluded;
            var oldLeftSideIsIncluded = LeftSideIsIncluded;

            // hide currently open graphs
            if (oldLeftSideIsIncluded)
            {
                // The graph for the type being hidden always exists on a fitted side, because
                // showing that type earlier created it.
                switch (_previousFittingGraphType)
                {
                    case FittingGraphType.Audiogram:
                        LeftGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.Music:
                        LeftMusicGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.FrequencyTranslation:
                        LeftFrequencyTranslationGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.VerifyComfort:
                        LeftVerifyComfortFittingGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.Tinnitus:
                        LeftTinnitusFittingGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.Audiometer:
                        LeftAudiometerFittingGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.MaxStableGain:
                        LeftFeedbackCancellerFittingGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.AcousticModelUpdatedGraph:
                        LeftAcousticModelUpdatedGraph.Visibility = Visibility.Hidden;
                        break;
                }
            }

            if (oldRightSideIsIncluded)
            {
                switch (_previousFittingGraphType)
                {
                    case FittingGraphType.Audiogram:
                        RightGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.Music:
                        RightMusicGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.FrequencyTranslation:
                        RightFrequencyTranslationGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.VerifyComfort:
                        RightVerifyComfortFittingGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.Tinnitus:
                        RightTinnitusFittingGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.Audiometer:
                        RightAudiometerFittingGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.MaxStableGain:
                        RightFeedbackCancellerFittingGraph.Visibility = Visibility.Hidden;
                        break;

                    case FittingGraphType.AcousticModelUpdatedGraph:
                        RightAcousticModelUpdatedGraph.Visibility = Visibility.Hidden;
                        break;
                }
            }

            // Audiogram, Tinnitus, Audiometer, MaxStableGain and AcousticModelUpdatedGraph
            // re-center the vertical axis after switching; Music, FrequencyTranslation and
            // VerifyComfort keep the current axis range.
            switch (graphType)
            {
                case FittingGraphType.Audiogram:
                    if (oldLeftSideIsIncluded)
                    {
                        LeftGraph.Visibility = Visibility.Visible;
                    }
                    if (oldRightSideIsIncluded)
                    {
                        RightGraph.Visibility = Visibility.Visible;
                    }
                    AutoCenterGraphs();
                    break;

                case FittingGraphType.Music:
                    if (oldLeftSideIsIncluded)
                    {
                        if (LeftMusicGraph == null)
                        {
                            // Lazy construction
                            _leftMusicGraph = new MusicGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _leftGraphViewModel };
                            _leftGraphContainer.Children.Add(LeftMusicGraph);
                        }
                        LeftMusicGraph.Visibility = Visibility.Visible;
                    }
                    if (oldRightSideIsIncluded)
                    {
                        if (RightMusicGraph == null)
                        {
                            // Lazy construction
                            _rightMusicGraph = new MusicGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _rightGraphViewModel };
                            _rightGraphContainer.Children.Add(RightMusicGraph);
                        }
                        RightMusicGraph.Visibility = Visibility.Visible;
                    }
                    break;

                case FittingGraphType.FrequencyTranslation:
                    if (oldLeftSideIsIncluded)
                    {
                        if (LeftFrequencyTranslationGraph == null)
                        {
                            // Lazy construction
                            _leftFrequencyTranslationGraph = new FrequencyTranslationFittingGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _leftGraphViewModel };
                            _leftGraphContainer.Children.Add(LeftFrequencyTranslationGraph);
                        }
                        LeftFrequencyTranslationGraph.Visibility = Visibility.Visible;
                    }
                    if (oldRightSideIsIncluded)
                    {
                        if (RightFrequencyTranslationGraph == null)
                        {
                            // Lazy construction
                            _rightFrequencyTranslationGraph = new FrequencyTranslationFittingGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _rightGraphViewModel };
                            _rightGraphContainer.Children.Add(RightFrequencyTranslationGraph);
                        }
                        RightFrequencyTranslationGraph.Visibility = Visibility.Visible;
                    }
                    break;

                // Same lazy pattern as the cases above: create once per side, add to that side's
                // container, then only toggle visibility.
                case FittingGraphType.VerifyComfort:
                    if (oldLeftSideIsIncluded)
                    {
                        if (LeftVerifyComfortFittingGraph == null)
                        {
                            _leftVerifyComfortFittingGraph = new VerifyComfortFittingGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _leftGraphViewModel };
                            _leftGraphContainer.Children.Add(LeftVerifyComfortFittingGraph);
                        }
                        LeftVerifyComfortFittingGraph.Visibility = Visibility.Visible;
                    }
                    if (oldRightSideIsIncluded)
                    {
                        if (RightVerifyComfortFittingGraph == null)
                        {
                            _rightVerifyComfortFittingGraph = new VerifyComfortFittingGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _rightGraphViewModel };
                            _rightGraphContainer.Children.Add(RightVerifyComfortFittingGraph);
                        }
                        RightVerifyComfortFittingGraph.Visibility = Visibility.Visible;
                    }
                    break;

                case FittingGraphType.Tinnitus:
                    if (oldLeftSideIsIncluded)
                    {
                        if (LeftTinnitusFittingGraph == null)
                        {
                            // TopMargin 45 is set only on the tinnitus and acoustic model graphs.
                            _leftTinnitusFittingGraph = new TinnitusFittingGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _leftGraphViewModel, TopMargin = 45 };
                            _leftGraphContainer.Children.Add(LeftTinnitusFittingGraph);
                        }
                        LeftTinnitusFittingGraph.Visibility = Visibility.Visible;
                    }
                    if (oldRightSideIsIncluded)
                    {
                        if (RightTinnitusFittingGraph == null)
                        {
                            _rightTinnitusFittingGraph = new TinnitusFittingGraph() { Width = Double.NaN, Height = Double.NaN, DataContext = _rightGraphViewModel, TopMargin = 45 };
                            _rightGraphContainer.Children.Add(RightTinnitusFittingGraph);
                        }
                        RightTinnitusFittingGraph.Visibility = Visibility.Visible;
                    }
                    AutoCenterGraphs();
                    break;

                case FittingGraphType.Audiometer:
                    if (oldLeftSideIsIncluded)
                    {
                        if (LeftAudiometerFittingGraph == null)
                        {
                            _leftAudiometerFittingGraph = new AudiometerFittingGraph { Width = Double.NaN, Height = Double.NaN, DataContext = _leftGraphViewModel };
                            _leftGraphContainer.Children.Add(LeftAudiometerFittingGraph);
                        }
                        LeftAudiometerFittingGraph.Visibility = Visibility.Visible;
                    }
                    if (oldRightSideIsIncluded)
                    {
                        if (RightAudiometerFittingGraph == null)
                        {
                            _rightAudiometerFittingGraph = new AudiometerFittingGraph { Width = Double.NaN, Height = Double.NaN, DataContext = _rightGraphViewModel };
                            _rightGraphContainer.Children.Add(RightAudiometerFittingGraph);
                        }
                        RightAudiometerFittingGraph.Visibility = Visibility.Visible;
                    }
                    AutoCenterGraphs();
                    break;

                case FittingGraphType.MaxStableGain:
                    if (oldLeftSideIsIncluded)
                    {
                        if (LeftFeedbackCancellerFittingGraph == null)
                        {
                            // Unlike the other graphs, this one binds to the side view model's
                            // MaxStableGainGraphViewModel rather than the side view model itself.
                            _leftFeedbackCancellerFittingGraph = new MaxStableGainGraph
                                                                 {
                                                                     Width = Double.NaN,
                                                                     Height = Double.NaN,
                                                                     DataContext = _leftGraphViewModel.MaxStableGainGraphViewModel
                                                                 };
                            _leftGraphContainer.Children.Add(LeftFeedbackCancellerFittingGraph);
                        }
                        LeftFeedbackCancellerFittingGraph.Visibility = Visibility.Visible;
                    }
                    if (oldRightSideIsIncluded)
                    {
                        if (RightFeedbackCancellerFittingGraph == null)
                        {
                            _rightFeedbackCancellerFittingGraph = new MaxStableGainGraph
                                                                  {
                                                                      Width = Double.NaN,
                                                                      Height = Double.NaN,
                                                                      DataContext = _rightGraphViewModel.MaxStableGainGraphViewModel
                                                                  };
                            _rightGraphContainer.Children.Add(RightFeedbackCancellerFittingGraph);
                        }
                        RightFeedbackCancellerFittingGraph.Visibility = Visibility.Visible;
                    }
                    AutoCenterGraphs();
                    break;

                case FittingGraphType.AcousticModelUpdatedGraph:
                    if (oldLeftSideIsIncluded)
                    {
                        if (LeftAcousticModelUpdatedGraph == null)
                        {
                            // Also sets a BottomMargin of 22, which no other graph here sets.
                            _leftAcousticModelUpdatedGraph = new AcousticModelUpdatedGraph
                                {
                                    Width = Double.NaN,
                                    Height = Double.NaN,
                                    DataContext = _leftGraphViewModel,
                                    TopMargin = 45,
                                    BottomMargin = 22
                                };
                            _leftGraphContainer.Children.Add(LeftAcousticModelUpdatedGraph);
                        }

                        LeftAcousticModelUpdatedGraph.Visibility = Visibility.Visible;
                    }

                    if (oldRightSideIsIncluded)
                    {
                        if (RightAcousticModelUpdatedGraph == null)
                        {
                            _rightAcousticModelUpdatedGraph = new AcousticModelUpdatedGraph
                                {
                                    Width = Double.NaN,
                                    Height = Double.NaN,
                                    DataContext = _rightGraphViewModel,
                                    TopMargin = 45,
                                    BottomMargin = 22
                                };
                            _rightGraphContainer.Children.Add(RightAcousticModelUpdatedGraph);
                        }

                        RightAcousticModelUpdatedGraph.Visibility = Visibility.Visible;
                    }
                    AutoCenterGraphs();
                    break;
            }

            // Runs after every real switch so the curve sources re-evaluate against the new
            // visible graph type.
            RefreshGraphViewModels();
        }

        /// <summary>
        /// Sends GraphVisibilityChanged to the frequency translation, response, verify comfort and
        /// RMS sources of each ear that has a view model.
        /// </summary>
        private void RefreshGraphViewModels()
        {
            // When the graph is changed we need to change the view model so that it uses the frequency translation data sources.
            if (LeftGraphViewModel != null)
            {
                LeftGraphViewModel.FrequencyTranslationCurves.GraphVisibilityChanged();
                LeftGraphViewModel.ResponseCurves.GraphVisibilityChanged();
                LeftGraphViewModel.VerifyComfort.GraphVisibilityChanged();
                LeftGraphViewModel.RMSValue.GraphVisibilityChanged();
            }

            if (RightGraphViewModel != null)
            {
                RightGraphViewModel.FrequencyTranslationCurves.GraphVisibilityChanged();
                RightGraphViewModel.ResponseCurves.GraphVisibilityChanged();
                RightGraphViewModel.VerifyComfort.GraphVisibilityChanged();
                RightGraphViewModel.RMSValue.GraphVisibilityChanged();
            }
        }
        #endregion

        #region Adjustment Decorators

        /// <summary>
        /// Resets the feature side shown by the upper view model to its full supported side.
        /// </summary>
        public void RestoreDefaultSupportedSide()
        {
            UpperGraphsViewModel.FeatureSupportedSide = UpperGraphsViewModel.SupportedSide;
        }

        /// <summary>
        /// The upper view model is always set; a missing side view model is skipped, which happens
        /// for single-sided fittings.
        /// </summary>
        private void SetViewModelsActive(bool active)
        {
            UpperGraphsViewModel.IsActive = active;

            if (_leftGraphViewModel != null)
            {
                _leftGraphViewModel.IsActive = active;
            }
            if (_rightGraphViewModel != null)
            {
                _rightGraphViewModel.IsActive = active;
            }
        }
        #endregion

        #region Painting

        public void SuspendPainting()
        {
          
        }

        public void ResumePainting()
        {
            
        }

        public void ResyncDecorators()
        {

        }
        #endregion

        #region Methods referenced from highlightCurves and highlightFrequencies
        /// <summary>
        /// Only adjustment decorators that are currently decorated receive the highlight; the
        /// others are skipped.
        /// </summary>
        public void HighlightMulticurveFrequencies(VisualCuesUpdatedEventArgs e)
        {
            foreach (WpfPanelAdjustmentDecoratorBase adjustmentDecorator in _adjustmentDecorators)
            {
                if (adjustmentDecorator.IsDecorated)
                {
                    adjustmentDecorator.OnHighlightMulticurveFrequencies(e);
                }
            }
        }

        public void HighlightMulticurveFrequencies(VisualCuesMediator vcm)
        {
            foreach (WpfPanelAdjustmentDecoratorBase adjustmentDecorator in _adjustmentDecorators)
            {
                if (adjustmentDecorator.IsDecorated)
                {
                    adjustmentDecorator.OnHighlightMulticurveFrequencies(vcm);
                }
            }
        }

        public void HighlightStandardFrequencies(VisualCuesUpdatedEventArgs e)
        {
        }

        public void HighlightStandardFrequencies(VisualCuesMediator vcm)
        {
        }

        #endregion

        #region Create Adjustment Decorators

        /// <summary>
        /// Each factory passes the current pair of side view models, either of which may be null,
        /// and registers the decorator so later instrument changes and highlight calls reach it.
        /// </summary>
        public IDecorator CreateWpfQuickFitPanelAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager)
        {
            var quickFitAdjustmentDecorator = new WpfQuickFitAdjustmentDecorator(_leftGraphViewModel, _rightGraphViewModel, Controller, this, visualCuesMediatorManager);
            _adjustmentDecorators.Add(quickFitAdjustmentDecorator);
            return quickFitAdjustmentDecorator;
        }

        public IDecorator CreateFrequencyFittingPanelAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager)
        {
            var frequencyFittingAdjustmentDecorator = new WpfFrequencyFittingAdjustmentDecorator(_leftGraphViewModel, _rightGraphViewModel, Controller, this, visualCuesMediatorManager);
            _adjustmentDecorators.Add(frequencyFittingAdjustmentDecorator);
            return frequencyFittingAdjustmentDecorator;
        }
        public IDecorator CreateFineTuningTablesPanelAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager)
        {
            var fineTuningAdjustmentDecorator = new FineTuningTablesAdjustmentDecorator(_leftGraphViewModel, _rightGraphViewModel, Controller, this, visualCuesMediatorManager);
            _adjustmentDecorators.Add(fineTuningAdjustmentDecorator);
            return fineTuningAdjustmentDecorator;
        }

        public IDecorator CreateSoundViewAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager)
        {
            var SoundViewAdjustmentDecorator =
                new WpfSoundViewAdjustmentDecorator(_leftGraphViewModel, _rightGraphViewModel, Controller, this, visualCuesMediatorManager);
            _adjustmentDecorators.Add(SoundViewAdjustmentDecorator);

            return SoundViewAdjustmentDecorator;
        }

        public IDecorator CreateMaxOutputAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager)
        {
            throw new InvalidOperationException();
        }

        public IDecorator CreateBandAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager)
        {
            throw new InvalidOperationException();
        }

        public IDecorator CreateChannelAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager)
        {
            throw new InvalidOperationException();
        }

        public void RemoveStandardDecorations()
        {

        }

        #endregion

        #region Verify Loudness Decorator
        /// <summary>
        /// Gives the new decorator only the view model for the requested side and null for the
        /// other; any Side value other than Left or Right throws.
        /// </summary>
        public IVerifyLoudnessGraphDecorator CreateVerifyLoudnessDecorator(Side singleSide, IAudiometerManager audiometerManager, VisualCuesMediatorManager visualCuesMediatorManager, IBeginInvoke beginInvoke)
        {
            switch (singleSide)
            {
                case Side.Left:
                    var leftVerifyLoudnessGraphDecorator = new VerifyLoudnessGraphDecorator(singleSide, audiometerManager, _leftGraphViewModel, null, Controller, this, visualCuesMediatorManager, beginInvoke);
                    _adjustmentDecorators.Add(leftVerifyLoudnessGraphDecorator);
                    return leftVerifyLoudnessGraphDecorator;
                case Side.Right:
                    var rightVerifyLoudnessGraphDecorator = new VerifyLoudnessGraphDecorator(singleSide, audiometerManager, null, _rightGraphViewModel, Controller, this, visualCuesMediatorManager, beginInvoke);
                    _adjustmentDecorators.Add(rightVerifyLoudnessGraphDecorator);
                    return rightVerifyLoudnessGraphDecorator;
                default:
                    throw new InvalidOperationException();
            }
        }
        #endregion

        /// <summary>
        /// Only the view model for the given side receives the managers. A call with
        /// FittingSide.Binaural matches neither branch here.
        /// </summary>
        public void SetAudiometerManager(InSituAudiometerManager sideAudiometerManager, FittingSide side, InSituAudiometerManager oppositeSideAudiometerManager)
        {
            // The null check covers a side with no view model, in which case nothing is set.
            if (RightGraphViewModel != null && side == FittingSide.Right)
            {
                RightGraphViewModel.OppositeInSituAudiometerManager = oppositeSideAudiometerManager;
                RightGraphViewModel.InSituAudiometerManager = sideAudiometerManager;
            }

            if (LeftGraphViewModel != null && side == FittingSide.Left)
            {
                LeftGraphViewModel.OppositeInSituAudiometerManager = oppositeSideAudiometerManager;
                LeftGraphViewModel.InSituAudiometerManager = sideAudiometerManager;
            }
        }

        #region IMainGraphDecorator - Methods to enter and exit Stream mode
        /// <summary>
        /// Enter stream mode
        /// </summary>
        public void ActivateAudioStreamingSettings()
        {
            // Updates the upper view model first, then forces every present side view model to the
            // streaming input source, and finally refreshes the curve sources so they recalculate
            // for streaming.
            UpperGraphsViewModel.ActivateAudioStreamingSettings();
            LeftGraphViewModel?.OverrideModelInputSource(MecoModelInputSource.AudioStreaming_Alsgaard2006);
            RightGraphViewModel?.OverrideModelInputSource(MecoModelInputSource.AudioStreaming_Alsgaard2006);
            RefreshGraphViewModels();
        }

        /// <summary>
        /// Exit stream mode
        /// </summary>
        public void DeactivateAudioStreamingSettings()
        {
            UpperGraphsViewModel.DeactivateAudioStreamingSettings();
            // Passing null clears the streaming override on each side view model, then the curve
            // sources are refreshed again.
            LeftGraphViewModel?.OverrideModelInputSource(null);
            RightGraphViewModel?.OverrideModelInputSource(null);
            RefreshGraphViewModels();
        }
        #endregion
    }
}

/*
 * Adds the main fitting graphs and the visual-cues mediator service on top of the screen director.
 * The graph decorator is either created in PopulateMainAppForm or taken over from a compatible
 * director in CopyControlsFromCompatibleDirector and rebound with ResetDirector. Show resyncs the
 * decorator, subscribes to instrument connection and mediator events, replays the mediators'
 * current highlights into it and queues a graph type refresh; Hide removes the same subscriptions.
 * The IVisualCuesMediatorService members forward selection, hover and highlight requests to
 * mediators held by VisualCuesMediatorManager or MulticurveVisualCuesMediatorManager, choosing the
 * set through ShowingMulticurve. The class registers itself as that service through AddServices,
 * and MEF's InheritedExport also exports derived directors under the interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.FrequencyRangeSelection;
using ProFit.Application.GlobalViews;
using ProFit.Application.MVC;
using ProFit.Application.Main.Patterns;
using ProFit.Application.Main.Windows;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.ComponentModel.Composition;

namespace ProFit.Application.Main.Directors
{
    /// <summary>
    /// This constitutes a fitting directors that normally needs to show a MultiVisualCuesGraph (MVCG)
    /// </summary>
    [InheritedExport(typeof(IVisualCuesMediatorService))]
    public abstract class FittingMainDirector : FittingScreenDirector, IVisualCuesMediatorService
    {
        #region Configuration

        /// <summary>
        /// This is the height of the background grey space between the graphs.
        /// </summary>
        public const int BetweenGraphSpace = 21;

        /// <summary>
        /// The number of additional pixels of space HorizontalAxisRangeView
        /// should move the VerticalAxisRangeView buttons to the left so they
        /// do not overlap the HorizontalAxisRangeView buttons.
        /// </summary>
        public const int ButtonCutoffWidth = 12;

        /// <summary>
        /// This is the y position for the TrackBar of the badge 0. For the subsequent badges the numbers will ve decreased by 22.
        /// </summary>
        public const int FirstTrackBarRowPosition = 25;

        #endregion

        #region Locals

        /// <summary>
        /// Handles the update of the MVCG.
        /// </summary>
        protected IMainGraphDecorator _MainGraphDecorator;
        #endregion

        #region Constructors

        /// <summary>
        /// No decorator is created here; _MainGraphDecorator stays null until PopulateMainAppForm
        /// or CopyControlsFromCompatibleDirector has run, so members that dereference it need one
        /// of those calls first.
        /// </summary>
        public FittingMainDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        #endregion

        #region Initialization

        protected override void Initialize()
        {
            Logger.LogDebugEntry("FittingMainDirector - Begin");
            // UpdateRealTimeCaptureSide narrows State.CurrentSide to the sides where real-time is
            // available and writes the result to the capture manager; for example, Binaural with
            // the left side unavailable becomes Right, and with both unavailable the empty result
            // falls back to Binaural.
            UpdateRealTimeCaptureSide();

            Logger.LogDebugEntry("FittingMainDirector - Before Local Copy");

            base.Initialize();
        }

        protected override void CopyControlsFromCompatibleDirector(Director mostRecentlyCreatedCompatibleDirector)
        {
            base.CopyControlsFromCompatibleDirector(mostRecentlyCreatedCompatibleDirector);

            // The as-cast gives null for any other director type, and the next line then
            // dereferences it, so the argument must be a FittingMainDirector.
            FittingMainDirector fittingMainDirector = mostRecentlyCreatedCompatibleDirector as FittingMainDirector;
            _MainGraphDecorator = fittingMainDirector._MainGraphDecorator;
            // The decorator instance is shared with the source director rather than rebuilt, so it
            // is pointed at this director before use.
            _MainGraphDecorator.ResetDirector(this);

            Logger.LogDebugEntry("FittingMainDirector - Leaving Local Copy");
        }

        /// <summary>
        /// Populates the main app form.
        /// </summary>
        protected override void PopulateMainAppForm()
        {
            base.PopulateMainAppForm();
            _MainGraphDecorator = new WPFMainGraphDecorator(Controller);
        }


        #endregion

        #region Event handlers

        protected void UpdateDirectorOnInstrumentChange()
        {
            // When called off the UI thread, the method re-enters itself through InvokeNow and
            // returns, so the update below always runs on the UI thread.
            if (BeginInvoke.InvokeRequired)
            {
                BeginInvoke.InvokeNow(() => UpdateDirectorOnInstrumentChange());
                return;
            }

            try
            {
                _MainGraphDecorator.SuspendPainting();

                _MainGraphDecorator.UpdateOnInstrumentChanged();
            }
            finally
            {
                // Resuming in finally keeps painting from staying suspended if
                // UpdateOnInstrumentChanged throws.
                _MainGraphDecorator.ResumePainting();
            }
        }

        protected override void OnPreInstrumentChanged(object sender, EventArgs e)
        {
            base.OnPreInstrumentChanged(sender, e);
            // The capture side is recalculated before the graphs are updated for the new
            // instrument.
            UpdateRealTimeCaptureSide();
            UpdateDirectorOnInstrumentChange();
        }

        /// <summary>
        /// Enforces the state of the toolbox buttons.
        /// </summary>
        protected override void EnforceSideRules()
        {
            UpdateRealTimeCaptureSide();
            // The capture manager's memory index is kept equal to the current preset index each
            // time the side rules are enforced.
            State.FittingDataManager.RealTimeCaptureManager.CurrentMemoryIndex = State.CurrentPresetIndex;
            base.EnforceSideRules();

            // Make sure we refresh the graphs, especially when coming from WorksheetScreen. Real-time will be toggled off from there.
            IFittingView _CurrentFittingView = ((NavigationController)AppController.Instance).ActiveView as IFittingView;
            // The decorators are resynced only when the active view is an IFittingView that
            // supports real-time; other views leave them untouched.
            if (_CurrentFittingView != null && _CurrentFittingView.SupportsFeature(FittingFeatures.RealTime))
            {
                _MainGraphDecorator.ResyncDecorators();
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Subscribed in Show on both the left and right instrument, so a connection change on
        /// either side recomputes the capture side.
        /// </summary>
        private void FittingInstrument_InstrumentConnectedChanged(object sender, EventArgs e)
        {
            UpdateRealTimeCaptureSide();
        }


        /// <summary>
        /// The FittingGraphDirectorState contains one - and only one - instruction for defining and determining if state view the FittingGraph should be displayed
        /// </summary>
        protected virtual FittingGraphType GetFittingGraphType()
        {
            // The conditional operator binds looser than ||, so Normal is chosen when any
            // supported instrument has a dedicated music preset at the current preset index or the
            // real-time view is presented, and Combined otherwise.
            return State.SupportedFittingInstruments.Any(fi => PresetUtils.IsDedicatedMusicPreset(fi.VirtualHearingAid, State.CurrentPresetIndex)) ||
                   Controller.RealTimePresentationMediator.IsRealTimeViewPresented
                       ? FittingGraphType.Normal
                       : FittingGraphType.Combined;
        }

        internal WPFMainGraphDecorator GetWpfMainGraphDecorator()
        {
            // Gives null when no decorator exists yet or when it is another IMainGraphDecorator
            // implementation; callers use null-conditional calls for that reason.
            return _MainGraphDecorator as WPFMainGraphDecorator;
        }

        /// <summary>
        /// Hides this director's content.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            // These removals mirror the subscriptions made in Show and must be kept in step with
            // them.
            State.FittingDataManager.Instruments[FittingSide.Left].InstrumentConnectionStatusChanged -= FittingInstrument_InstrumentConnectedChanged;
            State.FittingDataManager.Instruments[FittingSide.Right].InstrumentConnectionStatusChanged -= FittingInstrument_InstrumentConnectedChanged;

            // The custom remove accessor detaches the handler from every mediator currently held
            // by both managers.
            VisualCuesMediatorUpdated -= VisualCuesMediator_Updated;
        }

        /// <summary>
        /// Shows this director's content.
        /// </summary>
        public override void Show()
        {
            base.Show();
            // Show runs base first, then resyncs decorators, subscribes, replays the mediator
            // state, rebinds the decorator and finally queues the graph type refresh.
            _MainGraphDecorator.ResyncDecorators();
            State.FittingDataManager.Instruments[FittingSide.Left].InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectedChanged;
            State.FittingDataManager.Instruments[FittingSide.Right].InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectedChanged;

            // The add accessor attaches to the mediators present at this moment only; a mediator
            // added to a manager later receives the handler on the next Show.
            VisualCuesMediatorUpdated += VisualCuesMediator_Updated;

            foreach (VisualCuesMediator visualCuesMediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                // Each standard mediator's curve input level is replayed; in multicurve mode that
                // level is looked up in the multicurve manager instead.
                UpdateDecoratorFromVisualCuesMediators(visualCuesMediator.CurveInputLevel);
            }

            _MainGraphDecorator.ResetDirector(this);

            RefreshCurrentFittingGraphType();
        }

        public override void ShowCompletely()
        {
            // The decorator has to be decorated before its Content is placed in the screen's upper
            // area by ShowGraphs.
            _MainGraphDecorator.Decorate();
            ShowGraphs();

            base.ShowCompletely();
        }

        public override void HideCompletely()
        {
            // The reverse of ShowCompletely: the base hide runs before the decorator is
            // undecorated.
            base.HideCompletely();

            _MainGraphDecorator.UnDecorate();
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Shows the graphs.
        /// </summary>
        internal void ShowGraphs()
        {
            // The decorator's Content becomes the screen view model's upper content.
            FittingScreenViewModel.UpperContent = _MainGraphDecorator.Content;
        }

        /// <summary>
        /// Command invoked by the ToolBox.
        /// </summary>
        internal void PerformAutoCenterAllSides()
        {
            WPFMainGraphDecorator mainGraphDecorator = _MainGraphDecorator as WPFMainGraphDecorator;
            if (mainGraphDecorator != null)
            {
                // A single graph is centered: the left graph view model when the current side
                // includes Left, otherwise the right one.
                FittingViews.FittingGraphs.FittingGraphViewModel levels = ((Controller<FittingModel>)Controller).Model.CurrentSide.IsSideIncluded(FittingSide.Left)
                                               ? mainGraphDecorator.LeftGraphViewModel
                                               : mainGraphDecorator.RightGraphViewModel;

                levels.VerticalAxisRange.CenterCurves.Execute(null);
            }
        }

        #endregion

        public override void Dispose()
        {
            // The field is nulled after disposal, so a second Dispose skips the decorator and only
            // runs the base cleanup.
            if (_MainGraphDecorator != null)
            {
                _MainGraphDecorator.UnDecorate();
                _MainGraphDecorator.Dispose();
                _MainGraphDecorator = null;
            }

            base.Dispose();
        }


        #region IDataContextService Members

        protected override void AddServices(DataContextServiceProvider serviceProvider)
        {
            // Lets data contexts below this director resolve the visual-cues service as this
            // director.
            serviceProvider.AddService<IVisualCuesMediatorService>(this);
        }

        #endregion

        protected void UpdateDecoratorFromVisualCuesMediators(CurveInputLevel lvl)
        {
            // The mediator set is picked by display mode; a level with no mediator in that set
            // returns null and nothing is highlighted.
            if (ShowingMulticurve)
            {
                VisualCuesMediator visualCuesMediator = MulticurveVisualCuesMediatorManager.GetVisualCuesMediator(lvl);

                if (visualCuesMediator != null)
                {
                    _MainGraphDecorator.HighlightMulticurveFrequencies(visualCuesMediator);
                }
            }
            else
            {
                VisualCuesMediator visualCuesMediator = VisualCuesMediatorManager.GetVisualCuesMediator(lvl);

                if (visualCuesMediator != null)
                {
                    _MainGraphDecorator.HighlightStandardFrequencies(visualCuesMediator);
                }
            }
        }

        protected override void AutoCenterGraphs()
        {
            GetWpfMainGraphDecorator()?.AutoCenterGraphs();
        }

        protected override void RefreshCurrentFittingGraphType()
        {
            // The action is queued on the WPF dispatcher, so GetFittingGraphType is evaluated when
            // the queued action runs, not when this method is called.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(() => GetWpfMainGraphDecorator()?.ShowGraphsBasedOnCurrentViewType(GetFittingGraphType())));
        }

        #region Public properties

        public override FittingDirectorType FittingDirectorType { get { return FittingDirectorType.FittingWithGraphsWpf; } }

        #endregion

        #region IVisualCuesMediator implementation

        public void VisualCuesMediator_Updated(object sender, VisualCuesUpdatedEventArgs e)
        {
            // Three cases: with ranges, the decorator highlights them in the current mode; with no
            // ranges in standard mode, the highlights are rebuilt from that level's mediator; with
            // no ranges in multicurve mode, nothing happens.
            if (e.HighlightedFrequencyRanges is object)
            {
                if (ShowingMulticurve)
                {
                    _MainGraphDecorator.HighlightMulticurveFrequencies(e);
                }
                else
                {
                    _MainGraphDecorator.HighlightStandardFrequencies(e);
                }
            }
            else if (e.HighlightedFrequencyRanges is null && !ShowingMulticurve)
            {
                UpdateDecoratorFromVisualCuesMediators(e.CurveInputLevel);
            }
        }

        public void SetSelectedAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> selectedFrequencies, bool showIncrease, bool showDecrease)
        {
            // The mediator is looked up by adjustment name, and the selection is always recorded
            // with Binaural as the source side.
            VisualCuesMediatorManager.GetVisualCuesMediator(adjustment).SetSelectedAdjustmentIndices(sideToShowSymbols, FittingSide.Binaural, selectedFrequencies, showIncrease, showDecrease);
        }

        /// <summary>
        /// This method only resets data in class <see cref="VisualCuesMediator"/>
        /// </summary>
        // As the Opal 2 visual cues mediator for both adjustments is shared by Opal 2 and Multiflex, the corresponding adjustment is required to 
        // ensure changes are made to the visual cues mediator of the respective adjustment and the Opal 2 one doesn't cross over by 
        // accident.
        public void SetSelectedAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> selectedFrequencies)
        {
            // The selection is cleared by handing the named mediator an empty list for the
            // Binaural side.
            VisualCuesMediatorManager.GetVisualCuesMediator(adjustment).SetSelectedAdjustmentIndices(FittingSide.Binaural, new List<int>());
        }

        public void SetHoveredAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> hoveredFrequencies)
        {
            // Only used by Opal2 adjustments
            if (adjustment == "Opal2All")
            {
                // The Opal2All name fans the hover out to every standard mediator instead of a
                // single named one.
                VisualCuesMediatorManager.VisualCuesMediators.ForEach(vcm => vcm.Value.SetHoveredAdjustmentIndices(sideToShowSymbols, FittingSide.Binaural, hoveredFrequencies));
            }
            else
            {
                VisualCuesMediatorManager.GetVisualCuesMediator(adjustment).SetHoveredAdjustmentIndices(sideToShowSymbols, FittingSide.Binaural, hoveredFrequencies);
            }
        }

        public void SetHoveredAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> hoveredFrequencies)
        {
            // Only used by Opal2 adjustments
            if (adjustment == "Opal2All")
            {
                VisualCuesMediatorManager.VisualCuesMediators.ForEach(vcm => vcm.Value.SetHoveredAdjustmentIndices(FittingSide.Binaural, hoveredFrequencies));
            }
            else if (!string.IsNullOrEmpty(adjustment))
            {
                // A null or empty adjustment name is ignored here, whereas the four-argument
                // overload passes any name straight to GetVisualCuesMediator.
                VisualCuesMediatorManager.GetVisualCuesMediator(adjustment).SetHoveredAdjustmentIndices(FittingSide.Binaural, hoveredFrequencies);
            }
        }

        public void SetWeakSelectedAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> weakSelectedFrequencies)
        {
            // Weak selection is forwarded like the strong selection, with Binaural as the source
            // side.
            VisualCuesMediatorManager.GetVisualCuesMediator(adjustment).SetWeakSelectedAdjustmentIndices(sideToShowSymbols, FittingSide.Binaural, weakSelectedFrequencies);
        }

        public void SetWeakSelectedAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> weakSelectedFrequencies)
        {
            VisualCuesMediatorManager.GetVisualCuesMediator(adjustment).SetWeakSelectedAdjustmentIndices(FittingSide.Binaural, weakSelectedFrequencies);
        }

        public void ClearSelectionWhenGraphLosesFocus(string adjustment, bool value)
        {
            // Sets the focus-loss clearing flag on the mediator of the named adjustment only.
            VisualCuesMediatorManager.GetVisualCuesMediator(adjustment).ClearSelectionWhenGraphLosesFocus = value;
        }

        public void StoreSelectedFrequencyRangesToController(List<FrequencyRange> selectedFrequencyRanges)
        {
            // The ranges are stored under whatever side is current at the time of the call.
            Controller.StoreSelectedFrequencyRanges(State.CurrentSide, selectedFrequencyRanges);
        }

        public void SetFullyHighlightedCurves(CurveInputLevel curveInputLevelToFullyHighlight)
        {
            // Because 241 and 2All (which are Multicurve) are using separate Visual Cues Mediators we have to 
            // make sure that all Multicurve Visual Cues Mediators are correctly "un-hilighted"
            if (ShowingMulticurve)
            {
                // In multicurve mode every multicurve mediator gets the same flag: true for any
                // level other than None, false for None.
                foreach (VisualCuesMediator visualCuesMediator in MulticurveVisualCuesMediatorManager.VisualCuesMediators.Values)
                {
                    visualCuesMediator.SetFullyHighlightedCurve(FittingSide.Binaural, curveInputLevelToFullyHighlight != CurveInputLevel.None);
                }
            }
            else
            {
                // In standard mode only mediators whose level equals the requested one are set;
                // all others are cleared.
                foreach (VisualCuesMediator visualCuesMediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
                {
                    visualCuesMediator.SetFullyHighlightedCurve(FittingSide.Binaural, visualCuesMediator.CurveInputLevel == curveInputLevelToFullyHighlight);
                }
            }

        }
        public void SetFullyHighlightedCurves(List<CurveInputLevel> curveInputLevelsToFullyHighlight)
        {
            // Only standard mediators are touched regardless of display mode, and an empty list
            // clears the full highlight on all of them.
            foreach (VisualCuesMediator visualCuesMediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                visualCuesMediator.SetFullyHighlightedCurve(FittingSide.Binaural, curveInputLevelsToFullyHighlight.Contains(visualCuesMediator.CurveInputLevel));
            }
        }

        public void SetFullyHighlightedCurve(CurveInputLevel curveInputLevelToFullyHighlight, bool hilite)
        {
            foreach (VisualCuesMediator visualCuesMediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                // Mediators at other levels keep their current full-highlight state.
                if (visualCuesMediator.CurveInputLevel == curveInputLevelToFullyHighlight)
                {
                    visualCuesMediator.SetFullyHighlightedCurve(FittingSide.Binaural, hilite);
                }
            }
        }

        public List<FrequencyRange> FrequenciesSelectedInBasic(string adjustmentName)
        {
            // The same adjustment name is looked up in the multicurve or the standard manager
            // depending on the display mode.
            if (ShowingMulticurve)
            {
                return MulticurveVisualCuesMediatorManager.GetVisualCuesMediator(adjustmentName).FrequenciesSelectedInBasic;
            }

            return VisualCuesMediatorManager.GetVisualCuesMediator(adjustmentName).FrequenciesSelectedInBasic;
        }

        public event EventHandler<VisualCuesUpdatedEventArgs> VisualCuesMediatorUpdated
        {
            add
            {
                foreach (VisualCuesMediator mediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
                {
                    // Handlers are attached to standard and multicurve mediators alike, so the
                    // receiver must check ShowingMulticurve itself, as VisualCuesMediator_Updated
                    // does.
                    mediator.SelectedAdjustmentsChanged += value;
                }
                foreach (VisualCuesMediator mediator in MulticurveVisualCuesMediatorManager.VisualCuesMediators.Values)
                {
                    mediator.SelectedAdjustmentsChanged += value;
                }
            }
            remove
            {
                foreach (VisualCuesMediator mediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
                {
                    mediator.SelectedAdjustmentsChanged -= value;
                }
                foreach (VisualCuesMediator mediator in MulticurveVisualCuesMediatorManager.VisualCuesMediators.Values)
                {
                    mediator.SelectedAdjustmentsChanged -= value;
                }
            }
        }

        public bool ShowingMulticurve
        {
            get
            {
                // False whenever the controller or its display mode mediator is null.
                return Controller != null && Controller.GraphDisplayModeMediator != null && Controller.GraphDisplayModeMediator.ShowingMultiCurve;
            }
        }

        public void HighlightMulticurveFrequencyRanges(List<FrequencyHighlightRange> highlightRanges)
        {
            foreach (VisualCuesMediator visualCuesMediator in MulticurveVisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                // Fully highlighted curves are left as they are, so segment highlighting does not
                // replace a full highlight.
                if (!visualCuesMediator.FullyHighlightedCurve)
                {
                    visualCuesMediator.SetHighlightedCurveSegments(FittingSide.Binaural, highlightRanges);
                }
            }
        }
        
        public void HighlightStandardCurveFrequencyRanges(List<FrequencyHighlightRange> highlightRanges)
        {
            // Applies the same ranges to every standard mediator that is not fully highlighted.
            foreach (VisualCuesMediator visualCuesMediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                if (!visualCuesMediator.FullyHighlightedCurve)
                {
                    visualCuesMediator.SetHighlightedCurveSegments(FittingSide.Binaural, highlightRanges);
                }
            }
        }

        public void HighlightStandardCurveFrequencyRanges(CurveInputLevel inputLevel, List<FrequencyHighlightRange> highlightRanges)
        {
            foreach (VisualCuesMediator visualCuesMediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                // Only the mediator for the given input level is updated, and only if its curve is
                // not fully highlighted.
                if ((inputLevel == visualCuesMediator.CurveInputLevel) && (!visualCuesMediator.FullyHighlightedCurve))
                {
                    visualCuesMediator.SetHighlightedCurveSegments(FittingSide.Binaural, highlightRanges);
                }
            }
        }

        #endregion
    }
}

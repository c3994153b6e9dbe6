/*
 * Base for decorators that link the left and right fitting graphs to a set of visual-cues
 * mediators, one per curve input level. Decorate subscribes to each mediator's selection events,
 * allows inactive adjustments, and resets stroke, opacity and hover cursor on both graphs.
 * UnDecorate unsubscribes from the same events. Each event goes to a private handler that forwards
 * to a virtual _Override method, which subclasses replace. The mediator-service methods send
 * selection and hover from a curve to the mediator whose CurveInputLevel matches, found by a
 * linear search.
 */
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Patterns;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;

namespace ProFit.Application.Main
{
    public class WpfPanelAdjustmentDecoratorBase : IDecorator, IWpfGraphicalAdjustmentsMediatorService
    {
        /// <summary>
        /// Keyed by Left and Right. A value may be null when a side has no graph, so every loop
        /// over it checks for null.
        /// </summary>
        protected Dictionary<FittingSide, FittingGraphViewModel> BothSidesClients;
        protected ProFitFittingController Controller { get; set; }
        protected WPFMainGraphDecorator WPFMainGraphDecorator { get; set; }
        protected VisualCuesMediatorManager VisualCuesMediatorManager { get; set; }
        protected WpfPanelAdjustmentDecoratorBase(FittingGraphViewModel leftVM, FittingGraphViewModel rightVM, 
            ProFitFittingController controller, WPFMainGraphDecorator mainGraphDecorator, VisualCuesMediatorManager visualCuesMediatorManager)
        {
            Controller = controller;
            WPFMainGraphDecorator = mainGraphDecorator;
            VisualCuesMediatorManager = visualCuesMediatorManager;
            BothSidesClients = new Dictionary<FittingSide, FittingGraphViewModel>() { 
                {FittingSide.Left, leftVM},
                {FittingSide.Right, rightVM},
            };
        }

        public virtual void UpdateViewModels(FittingGraphViewModel LeftGraphViewModel, FittingGraphViewModel RightGraphViewModel)
        {
            // Read before UnDecorate, which clears IsDecorated. This lets the method know whether
            // to decorate again after the swap.
            var isDecorated = IsDecorated;
            if (isDecorated)
            {
                // The old view models are undecorated before they are replaced, so their graphs
                // are reset and the handlers are removed before Decorate subscribes again.
                UnDecorate();
            }

            BothSidesClients = new Dictionary<FittingSide, FittingGraphViewModel>() { 
                {FittingSide.Left, LeftGraphViewModel},
                {FittingSide.Right, RightGraphViewModel},
            };

            if (isDecorated)
            {
                Decorate();
            }
        }

        /// <summary>
        /// Set by Decorate and cleared by UnDecorate; UpdateViewModels uses it to decide whether to
        /// redecorate.
        /// </summary>
        public bool IsDecorated { get; protected set; }

        public virtual void Decorate()
        {
            // Subscribes to the mediators present now; UnDecorate unsubscribes from those present
            // when it runs.
            foreach (var vcm in VisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                vcm.SelectedAdjustmentsChanged += OnVcmSelectedAdjustmentsChanged; 
                vcm.IsAdjustmentSelectedChanged += OnVcmIsAdjustmentSelectedChanged; 
                vcm.AllowInactiveAdjustments = true; 
            }

            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    vm.UseThickerHighlightedCurveStroke = false;
                    vm.NonHighlightedCurveSegmentOpacity = 1;
                    // Vertical-scroll cursor over each curve; the sound-view subclass replaces it
                    // depending on real-time state.
                    vm.ResponseCurves.ForEachCurveViewModel((curveVM) => curveVM.HoverCursor = Cursors.ScrollNS);
                }
            }

            IsDecorated = true;
        }

        public virtual void UnDecorate()
        {
            foreach (var vcm in VisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                vcm.SelectedAdjustmentsChanged -= OnVcmSelectedAdjustmentsChanged;
                vcm.IsAdjustmentSelectedChanged -= OnVcmIsAdjustmentSelectedChanged;
            }

            IsDecorated = false;
        }

        public virtual void OnVcmIsAdjustmentSelectedChanged_Override(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A fixed private method gives += and -= the same delegate, while subclasses change
        /// behaviour through the public virtual method.
        /// </summary>
        private void OnVcmIsAdjustmentSelectedChanged(object sender, EventArgs e)
        {
            OnVcmIsAdjustmentSelectedChanged_Override(sender, e);
        }

        public virtual void OnVcmSelectedAdjustmentsChanged_Override(object sender, VisualCuesUpdatedEventArgs e)
        {
        }

        private void OnVcmSelectedAdjustmentsChanged(object sender, VisualCuesUpdatedEventArgs e)
        {
            OnVcmSelectedAdjustmentsChanged_Override(sender, e);
        }

        /// <summary>
        /// Both overloads feed the same virtual: this one with the event's ranges, the next with
        /// the mediator's highlighted segments.
        /// </summary>
        public void OnHighlightMulticurveFrequencies(VisualCuesUpdatedEventArgs e)
        {
            UpdateHighlightedMulticurveFrequencies(e.HighlightedFrequencyRanges);
        }

        public void OnHighlightMulticurveFrequencies(VisualCuesMediator vcm)
        {
            UpdateHighlightedMulticurveFrequencies(vcm.HighlightedCurveSegments);
        }

        // Intended to be implemented by Decorator subclasses
        protected virtual void UpdateHighlightedMulticurveFrequencies(List<FrequencyHighlightRange> highlightRanges)
        {
        }

        /// <summary>
        /// Clears the selection on every mediator of another level, passing one shared empty list,
        /// then sets the requested level's selection, and always returns true. For example,
        /// selecting [2, 3] on one level first empties all other levels. The requested level's
        /// mediator is not null-checked, unlike in the mouse methods.
        /// </summary>
        public virtual bool SetSelectedIndices(CurveInputLevel lvl, List<int> selectedIndices, FittingSide setFromSide)
        {
            //Deselect everything else so that if one curve is selected others are deselected
            var emptyIntList = new List<int>();
            foreach (var vcm in VisualCuesMediatorManager.VisualCuesMediators.Values) {
                if (vcm.CurveInputLevel != lvl)
                {
                    vcm.SetSelectedAdjustmentIndices(setFromSide, emptyIntList);
                }
            }


            GetMediatorFromCurveInputLevel(lvl).SetSelectedAdjustmentIndices(setFromSide, selectedIndices);
            return true;
        }
        public virtual void OnMouseEnterCurve(FittingSide setFromSide, CurveInputLevel lvl)
        {
            VisualCuesMediator vcm = GetMediatorFromCurveInputLevel(lvl);
            if (vcm != null)
            {
                vcm.SetAdjustmentMousedOver(true);
            }
        }

        public virtual void OnMouseLeaveCurve(FittingSide setFromSide, CurveInputLevel lvl)
        {
            VisualCuesMediator vcm = GetMediatorFromCurveInputLevel(lvl);
            if (vcm != null)
            {
                vcm.SetAdjustmentMousedOver(false);
            }
        }

        /// <summary>
        /// False when no mediator exists for the level.
        /// </summary>
        public virtual bool DoesCurveClearSelectionWhenFocusLost(CurveInputLevel lvl)
        {
            var retVal = false;

            VisualCuesMediator vcm = GetMediatorFromCurveInputLevel(lvl);
            if (vcm != null)
            {
                retVal = vcm.ClearSelectionWhenGraphLosesFocus;
            }

            return retVal;
        }

        /// <summary>
        /// True when the level's curve is marked fully highlighted or has a selected adjustment;
        /// false when there is no mediator.
        /// </summary>
        public bool IsCurveFullyHighlighted(CurveInputLevel lvl)
        {
            bool retVal = false;

            VisualCuesMediator vcm = GetMediatorFromCurveInputLevel(lvl);
            if (vcm != null)
            {
                retVal = vcm.FullyHighlightedCurve || vcm.IsAdjustmentSelected;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the first mediator whose level matches, or null if none does.
        /// </summary>
        protected VisualCuesMediator GetMediatorFromCurveInputLevel(CurveInputLevel lvl)
        {
            foreach (VisualCuesMediator vcm in VisualCuesMediatorManager.VisualCuesMediators.Values) {
                if (vcm.CurveInputLevel == lvl)
                {
                    return vcm;
                }
            }

            return null;
        }
    }
}

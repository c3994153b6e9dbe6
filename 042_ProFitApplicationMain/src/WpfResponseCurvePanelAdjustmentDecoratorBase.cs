/*
 * Extends the panel base to drive the response-curve view models on both graphs. Decorate
 * registers this object as each graph's graphical-adjustment service, resets handles and
 * whole-curve highlighting, and pushes an empty selection to every curve. Mediator events are then
 * turned into calls on the matching curve on each side. A selection change passes the selected,
 * hovered and weak-selected indices and the arrow flags only when the side is active, the circuits
 * allow it and every index fits the instrument's channel count. UnDecorate clears the graphical
 * adjustments before the base unsubscribes.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Patterns;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;

namespace ProFit.Application.Main
{
    public class WpfResponseCurvePanelAdjustmentDecoratorBase : WpfPanelAdjustmentDecoratorBase
    {
        public WpfResponseCurvePanelAdjustmentDecoratorBase(FittingGraphViewModel leftVM, FittingGraphViewModel rightVM, 
            ProFitFittingController controller, WPFMainGraphDecorator mainGraphDecorator, VisualCuesMediatorManager visualCuesMediatorManager) :
            base(leftVM, rightVM, controller, mainGraphDecorator, visualCuesMediatorManager)
        {
        }

        /// <summary>
        /// Runs the action on every curve view model of each non-null side.
        /// </summary>
        protected void ForAllResponseCurvesOnAllSides(Action<CurveViewModel> action)
        {
            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    vm.ResponseCurves.ForEachCurveViewModel(action);
                }
            }
        }

        public override void Decorate()
        {
            // Base first, so event subscriptions and the shared stroke, opacity and cursor
            // settings exist before the curve-specific reset below.
            base.Decorate();

            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    // Passes this decorator, which implements
                    // IWpfGraphicalAdjustmentsMediatorService, to the graph's response curves.
                    vm.ResponseCurves.SetupGraphicalAdjustments(this);
                    vm.ResponseCurves.ForEachCurveViewModel((curveVM) =>
                    {
                        curveVM.AlwaysShowHandles = false;
                        curveVM.ShowHandles = false;
                        curveVM.ShowHandlesIfSelected = false;
                        curveVM.IsWholeCurveHighlighted = true;

                        // Starts each curve highlighted with no segments, no indices and no
                        // arrows, that is, with nothing selected.
                        curveVM.OnSelectedAdjustmentsChanged(true, null, null, null, null, false, false, true);
                    });

                    vm.Multicurves.IsWholeCurveHighlighted = true;
                }
            }

            IsDecorated = true;
        }

        public override void UnDecorate()
        {
            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    // Removed before the base unsubscribes from the mediators.
                    vm.ResponseCurves.ClearGraphicalAdjustments();
                }
            }

            base.UnDecorate();
        }

        /// <summary>
        /// The sender is cast directly, which relies on this handler being subscribed only to
        /// VisualCuesMediator events. Each side's curve for that mediator's level gets its handle
        /// and temporary highlight state.
        /// </summary>
        public override void OnVcmIsAdjustmentSelectedChanged_Override(object sender, EventArgs e)
        {
            var vcm = (VisualCuesMediator)sender;
            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    var curveVM = vm.ResponseCurves.GetCurveViewModel(vcm.CurveInputLevel);

                    // if there are no curve selections, no need to update this value
                    // since it won't get used
                    if (curveVM != null)
                    {
                        // Hover alone shows handles here, whereas the selection handler below
                        // requires both hover and selection.
                        curveVM.ShowHandles = vcm.IsAdjustmentMousedOver;
                        curveVM.ShowHandlesIfSelected = vcm.IsAdjustmentSelected;

                        var isHighlighted = vcm.IsAdjustmentSelected || vcm.FullyHighlightedCurve;

                        curveVM.IsWholeCurveHighlightedTemp = isHighlighted;
                    }
                }
            }
        }

        public override void OnVcmSelectedAdjustmentsChanged_Override(object sender, VisualCuesUpdatedEventArgs e)
        {
            // Null when no mediator has the event's level; it is used only once an instrument and
            // a curve are found.
            var vcm = GetMediatorFromCurveInputLevel(e.CurveInputLevel);
            foreach (var kvp in BothSidesClients)
            {
                var side = kvp.Key;
                var vm = kvp.Value;
                if (vm != null)
                {
                    var fi = vm.ResponseCurves.FittingInstrument;
                    // A side whose instrument has no virtual hearing aid is skipped, because the
                    // range check reads its channel configuration.
                    if (fi.VirtualHearingAid != null)
                    {
                        var selectedIndices = e.SelectedIndices[side];
                        var hoveredIndices = e.HoveredIndices[side];
                        var weakSelectedIndices = e.WeakSelectedIndices[side];

                        // Passed unchanged to every branch, so the whole-curve highlight follows
                        // the mediator even when the adjustments are cleared.
                        var isHighlighted = vcm.FullyHighlightedCurve || vcm.IsAdjustmentSelected;

                        var curveVM = vm.ResponseCurves.GetCurveViewModel(e.CurveInputLevel);
                        if (curveVM != null)
                        {
                            // A side that the model's current side does not include gets no
                            // segments, no indices and no arrows.
                            if (!FittingSideExtensions.IsSideIncluded(Controller.Model.CurrentSide, side))
                            {
                                //Deactivate adjustments
                                curveVM.OnSelectedAdjustmentsChanged(isHighlighted, null, null, null, null, false, false, true);
                            }
                            else
                            {
                                //Setup adjustments properly
                                if (Controller.Model.BinauralCircuitsIncompatible && e.SetFromSide != side && e.SetFromSide != FittingSide.Binaural)
                                {
                                    //Circuits are incompatible and we are setting from the other side (link settings is off or is an incompaibility reason)
                                    //Disable clicking on other sides curves, simulating ProFit behavior
                                    curveVM.OnSelectedAdjustmentsChanged(isHighlighted, null, null, null, null, false, false, true);
                                }
                                else if (AreIndicesInRangeOfInstrumentsAdjustments(fi, selectedIndices))
                                {
                                    // The only branch that passes real indices and the mediator's
                                    // arrow flags.
                                    curveVM.OnSelectedAdjustmentsChanged(isHighlighted,
                                                                         vcm.HighlightedCurveSegments,
                                                                         selectedIndices,
                                                                         hoveredIndices,
                                                                         weakSelectedIndices,
                                                                         vcm.ShowDecrease,
                                                                         vcm.ShowIncrease,
                                                                         true);
                                }
                                else
                                {
                                    // Reached when any selected index is at or beyond this
                                    // instrument's channel count.
                                    curveVM.OnSelectedAdjustmentsChanged(isHighlighted, null, null, null, null, false, false, true);
                                }
                            }

                            // These two lines adjust the IsSelected and IsMouseOver properties of the CurveViewModel so that the handles appear and disappear in sync 
                            // as well as the main graph and other graphs
                            curveVM.ShowHandlesIfSelected = vcm.IsAdjustmentSelected;
                            // Handles show on hover only while an adjustment is also selected.
                            curveVM.ShowHandles = vcm.IsAdjustmentMousedOver && vcm.IsAdjustmentSelected;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when every index is below the channel count, and true for an empty list. For
        /// example, with 16 channels, [3, 15] gives true and [3, 16] gives false.
        /// </summary>
        protected bool AreIndicesInRangeOfInstrumentsAdjustments(IFittingInstrument fi, List<int> indices)
        {
            var numAdjustments = fi.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Count;
            foreach (var index in indices)
            {
                if (index >= numAdjustments)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both sides receive the same list instance.
        /// </summary>
        protected override void UpdateHighlightedMulticurveFrequencies(List<FrequencyHighlightRange> highlightRanges)
        {
            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    vm.Multicurves.MultiCurveHighlightRanges = highlightRanges;
                }
            }
        }
    }
}

/*
 * Sets up the left and right fitting graphs so that response curves show per-channel adjustments,
 * but no curve is ever drawn fully highlighted and a change made on one side does not reach the
 * other. Decorate runs the shared response-curve setup first and then overrides parts of it. It
 * turns on the thicker stroke, hides the multi-adjustment music bars, switches off whole-curve
 * highlighting and makes the highlight colour transparent. It also stops side-change event firing
 * on the per-level mediators and on those in MultiCurveVisualCuesMediatorManager. UnDecorate
 * restores the firing flag and the music bars before the base teardown runs. The selection handler
 * follows the base one, except that it always passes false for the highlight and drops the
 * increase/decrease arrows for a dedicated music preset.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Patterns;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.Windows.Media;

namespace ProFit.Application.Main
{
    public class FineTuningTablesAdjustmentDecorator : WpfResponseCurvePanelAdjustmentDecoratorBase
    {
        /// <summary>
        /// Copies of the view models given to the constructor. UpdateViewModels replaces only
        /// BothSidesClients, so these keep the original pair.
        /// </summary>
        private FittingGraphViewModel _leftVM;
        private FittingGraphViewModel _rightVM;

        public FineTuningTablesAdjustmentDecorator(FittingGraphViewModel leftVM, FittingGraphViewModel rightVM,
            ProFitFittingController controller, WPFMainGraphDecorator mainGraphDecorator, VisualCuesMediatorManager visualCuesMediatorManager) : 
            base(leftVM, rightVM, controller, mainGraphDecorator, visualCuesMediatorManager)
        {
            _leftVM = leftVM;
            _rightVM = rightVM;
        }

        /// <summary>
        /// Second mediator manager, separate from the base VisualCuesMediatorManager. Decorate and
        /// UnDecorate both enumerate its mediators without a null check, so it must be assigned
        /// before either is called.
        /// </summary>
        public VisualCuesMediatorManager MultiCurveVisualCuesMediatorManager { get; set; }

        public override void Decorate()
        {
            // Must run first: the base sets the thinner stroke and turns whole-curve highlighting
            // on, and the lines below then overwrite those values.
            base.Decorate();

            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    // Replaces the false that base Decorate has just set.
                    vm.UseThickerHighlightedCurveStroke = true;

                    // Prevent highlight of multicurves
                    vm.Multicurves.IsWholeCurveHighlighted = false;
                    // Turned back on in UnDecorate.
                    vm.MusicBars.ShowMultiAdjustmentBars = false;
                }
            }

            // Applies to every curve view model on each non-null side, so a curve level shown on
            // both graphs is handled twice.
            ForAllResponseCurvesOnAllSides((curveVM) => 
            { 
                curveVM.IsWholeCurveHighlighted = false; 
                // GetMediatorFromCurveInputLevel returns null when no mediator has this level, so
                // the next lines assume there is a mediator for every curve level present.
                var vcm = GetMediatorFromCurveInputLevel(curveVM.CurveInputLevel);
                vcm.SetFullyHighlightedCurve(FittingSide.Binaural, false); // When multicurve input active, no curve should be completely highlighted
                vcm.DoesFireSelectedAdjustmentsChangedEventOnSideChanged = false; // When multicurve input active, one side can't effect another
                // With a transparent colour, a highlighted segment draws no visible tint.
                curveVM.HighlightColor = System.Windows.Media.Colors.Transparent; 
            });

            // The multicurve mediators are covered separately because they are not in the base
            // VisualCuesMediatorManager.
            foreach (var vcm in MultiCurveVisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                vcm.DoesFireSelectedAdjustmentsChangedEventOnSideChanged = false;
            }
        }

        public override void UnDecorate()
        {
            // Restores side-change firing on the mediator of each curve level that Decorate
            // switched off; the highlight colour is set to transparent again.
            ForAllResponseCurvesOnAllSides((curveVM) => { curveVM.HighlightColor = System.Windows.Media.Colors.Transparent; GetMediatorFromCurveInputLevel(curveVM.CurveInputLevel).DoesFireSelectedAdjustmentsChangedEventOnSideChanged = true;  });

            foreach (var vcm in MultiCurveVisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                vcm.DoesFireSelectedAdjustmentsChangedEventOnSideChanged = true;
            }

            // Only the music bars are restored here; stroke and opacity are reset the next time
            // the base Decorate runs.
            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    vm.MusicBars.ShowMultiAdjustmentBars = true;
                }
            }
 
            // Called last, so graphical adjustments are cleared and the handlers are unsubscribed
            // only after the flags above are back.
            base.UnDecorate();
        }

        /// <summary>
        /// Replaces the response-curve base handler and keeps its branch structure; only the
        /// highlight value and the arrow flags differ.
        /// </summary>
        public override void OnVcmSelectedAdjustmentsChanged_Override(object sender, VisualCuesUpdatedEventArgs e)
        {
            // Null if no mediator matches the event's level; it is dereferenced only inside the
            // instrument and curve checks below.
            var vcm = GetMediatorFromCurveInputLevel(e.CurveInputLevel);
            foreach (var kvp in BothSidesClients)
            {
                var side = kvp.Key;
                var vm = kvp.Value;

                if (vm != null)
                {
                    var fi = vm.ResponseCurves.FittingInstrument;
                    if (fi.VirtualHearingAid != null)
                    {
                        // Each index set is read per side, so the left and right curves can
                        // receive different selections from the same event.
                        var selectedIndices = e.SelectedIndices[side];
                        var hoveredIndices = e.HoveredIndices[side];
                        var weakSelectedIndices = e.WeakSelectedIndices[side];

                        // Stays false in every branch, whereas the base handler uses
                        // FullyHighlightedCurve or IsAdjustmentSelected, so no curve becomes
                        // wholly highlighted here.
                        var isHighlighted = false;

                        // Null when this side's graph has no curve for the event's level; that
                        // side is then left untouched.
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
                                    // Local copies, so the arrows can be suppressed for this side
                                    // without changing the mediator's own flags.
                                    var showDecrease = vcm.ShowDecrease;
                                    var showIncrease = vcm.ShowIncrease;
                                    // Checked against the current preset of this side's
                                    // instrument. In a dedicated music preset both arrows are
                                    // hidden, but the selection and highlighted segments are still
                                    // passed.
                                    if (fi.VirtualHearingAid.IsDedicatedMusicPreset(fi.CurrentPresetIndex))
                                    {
                                        showDecrease = showIncrease = false;
                                    }

                                    // The only branch that hands real indices to the curve.
                                    curveVM.OnSelectedAdjustmentsChanged(isHighlighted,
                                                                         vcm.HighlightedCurveSegments,
                                                                         selectedIndices,
                                                                         hoveredIndices,
                                                                         weakSelectedIndices,
                                                                         showDecrease,
                                                                         showIncrease,
                                                                         true);
                                }
                                else
                                {
                                    // Reached when any selected index is at or beyond this
                                    // instrument's channel count; for example, index 12 with 12
                                    // channels clears the curve's selection.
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
    }
}

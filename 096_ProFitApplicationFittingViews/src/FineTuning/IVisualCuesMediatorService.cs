/*
 * Declares the fine-tuning contract for sharing selection, hover, weak-selection and highlight
 * cues between the panels that show one adjustment. Callers push state through the Set and
 * Highlight methods, and listeners learn of changes through the VisualCuesMediatorUpdated event.
 * Because it extends the screen-level mediator interface, any implementer must also meet that
 * interface.
 */
using System;
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FineTuning
{
    /// <summary>
    /// Carries fine-tuning selection, hover and highlight cues between views of one adjustment.
    /// Adjustments are keyed by name string, and each call passes the side the cue was set from.
    /// The fine-tuning panels' contract; it is the screen's mediator service under this name.
    /// </summary>
    public interface IVisualCuesMediatorService : ProFit.Application.FittingViews.IVisualCuesMediatorService

    {
        /// <summary>
        /// Beyond the adjustment, index list and originating side, the longer overload also names
        /// the side whose graph shows symbols and whether increase and decrease markers appear.
        /// </summary>
        void SetSelectedAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> selectedFrequencies, bool showIncrease, bool showDecrease);
        void SetSelectedAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> indices);

        void SetHoveredAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> hoveredFrequencies);
        void SetHoveredAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> indices);

        void SetWeakSelectedAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> weakSelectedFrequencies);
        void SetWeakSelectedAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> indices);

        /// <summary>
        /// value chooses whether the named adjustment's selection is cleared when its graph loses
        /// focus.
        /// </summary>
        void ClearSelectionWhenGraphLosesFocus(string adjustment, bool value);

        /// <summary>
        /// Returns the frequency ranges selected in the basic view for the named adjustment.
        /// </summary>
        List<ProFit.Application.FittingViews.FrequencyRangeSelection.FrequencyRange> FrequenciesSelectedInBasic(string adjustmentName);
        event EventHandler<VisualCuesUpdatedEventArgs> VisualCuesMediatorUpdated;
        bool ShowingMulticurve { get; }

        void StoreSelectedFrequencyRangesToController(List<ProFit.Application.FittingViews.FrequencyRangeSelection.FrequencyRange> selectedFrequencyRanges);

        void HighlightMulticurveFrequencyRanges(List<FrequencyHighlightRange> highlightRanges);

        void HighlightStandardCurveFrequencyRanges(List<FrequencyHighlightRange> highlightRanges);
        void HighlightStandardCurveFrequencyRanges(CurveInputLevel inputLevel, List<FrequencyHighlightRange> highlightRanges);
        /// <summary>
        /// Whole curves are highlighted per input level; SetFullyHighlightedCurve switches a single
        /// level on or off through hilite.
        /// </summary>
        void SetFullyHighlightedCurves(CurveInputLevel curveInputLevelToFullyHighlight);
        void SetFullyHighlightedCurves(List<CurveInputLevel> curveInputLevelsToFullyHighlight);
        void SetFullyHighlightedCurve(CurveInputLevel curveInputLevelToFullyHighlight, bool hilite);
    }
}

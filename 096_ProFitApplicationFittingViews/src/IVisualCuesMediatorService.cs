using System.Collections.Generic;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FrequencyRangeSelection;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
    public enum VolumeControlType
    {
        None,
        Analog,
        Digital,
        CapSwitch,
        PushButton
    }

    /// <summary>
    /// Routes graph highlight requests from controls to the graph, which raises
    /// VisualCuesMediatorUpdated when the cues change.
    /// </summary>
    public interface IVisualCuesMediatorService
    {
        /// <summary>
        /// 1. remove HoveredPoint on this adjustment
        /// 2. add eyeIcons on top of this adjustment
        /// </summary>
        void SetSelectedAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> selectedFrequencies, bool showIncrease, bool showDecrease);
        /// <summary>
        /// Overload without a symbol side; takes indices rather than frequencies.
        /// </summary>
        void SetSelectedAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> indices);

        /// <summary>
        /// Hover highlights are lighter than selections and are replaced on each mouse move.
        /// </summary>
        void SetHoveredAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> hoveredFrequencies);
        /// <summary>
        /// Overload taking indices, with no separate side for the symbols.
        /// </summary>
        void SetHoveredAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> indices);

        /// <summary>
        /// Set to "weak" hilite. These points are ones the user has selected, but there are
        /// other points which override the hilite
        /// </summary>
        void SetWeakSelectedAdjustmentIndices(string adjustment, FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> weakSelectedFrequencies);
        /// <summary>
        /// Index-based overload of the weak highlight.
        /// </summary>
        void SetWeakSelectedAdjustmentIndices(string adjustment, FittingSide setFromSide, List<int> indices);

        /// <summary>
        /// Allows client to clear the frequency highlights and eye icons when the graph tool loses focus.
        /// This is used by fine tuning
        /// </summary>
        void ClearSelectionWhenGraphLosesFocus(string adjustment, bool value);

        /// <summary>
        /// Get a list of all of the selected ranges
        /// </summary>
        List<FrequencyRange> FrequenciesSelectedInBasic(string adjustmentName);

        /// <summary>
        /// Fine Tuning control got instruction (e.g. mouse down on a band pole). Currently, the
        /// set of selected frequency ranges comes from there.
        /// </summary>
        /// <param name="selectedFrequencyRanges">Collection of ranges that are currently selected in controller</param>
        void StoreSelectedFrequencyRangesToController(List<FrequencyRange> selectedFrequencyRanges);

        /// <summary>
        /// Indicate to Mediator (passing to Graph) from whom the frequency range should be highlighted.
        /// Client does not know (or care) about Graph. 
        /// Currently it is used by Control, to highlight ranges on multicurve. 
        /// </summary>
        /// <param name="highlightRanges">List of frequency Ranges to highlight.</param>
        void HighlightMulticurveFrequencyRanges(List<FrequencyHighlightRange> highlightRanges);

        /// <summary>
        /// Indicate to Mediator (passing to Graph) from whom the frequency range should be highlighted.
        /// Client does not know (or care) about Graph. 
        /// Currently it is used by Control, to highlight ranges on guidelines curves. 
        /// </summary>
        /// <param name="highlightRanges">List of frequency Ranges to highlight.</param>
        void HighlightStandardCurveFrequencyRanges(List<FrequencyHighlightRange> highlightRanges);

        /// <summary>
        /// Indicate to Mediator (passing to Graph) from whom the frequency range should be highlighted.
        /// Client does not know (or care) about Graph. 
        /// Currently it is used by Control, to highlight ranges on hearing aid gain curve. 
        /// </summary>
        /// <param name="inputLevel">the curve input level</param>
        /// <param name="highlightRanges">List of frequency Ranges to highlight.</param>
        void HighlightStandardCurveFrequencyRanges(CurveInputLevel inputLevel, List<FrequencyHighlightRange> highlightRanges);

        /// <summary>
        /// Indicate to Mediator (passing to Graph) which curves should be fully highlighted
        /// (i.e. the whole curve instead of the tic lines). This is used when the user hovers over the band pole
        /// </summary>
        void SetFullyHighlightedCurves(CurveInputLevel curveInputLevelToFullyHighlight);

        /// <summary>
        /// Indicate to Mediator (passing to Graph) which curves should be fully highlighted
        /// (i.e. the whole curve instead of the tic lines). This is used when the user hovers over the band pole
        /// </summary>
        void SetFullyHighlightedCurves(List<CurveInputLevel> curveInputLevelsToFullyHighlight);

        /// <summary>
        /// arbitary to hilite/not hilite the fully hilited curve, set by SetFullyHighlightedCurves
        /// </summary>
        void SetFullyHighlightedCurve(CurveInputLevel curveInputLevelToFullyHighlight, bool hilite);

        /// <summary>
        /// Event raised when Mediator has new value in visualcues
        /// </summary>
        event System.EventHandler<VisualCuesUpdatedEventArgs> VisualCuesMediatorUpdated;

        /// <summary>
        /// True if the graph is currently showing multicurve, false if guidelines are showing as standard curves
        /// </summary>
        bool ShowingMulticurve { get; }
    }
}

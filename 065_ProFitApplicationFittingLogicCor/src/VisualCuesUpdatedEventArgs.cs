/*
 * Carries one update of curve visual cues. It holds the side the update targets, the side it came
 * from and the input level. It also holds per-side lists of selected, hovered and weak-selected
 * indices, plus optional frequency highlight ranges. The constructor stores the caller's
 * dictionaries and list by reference, not as copies, so later edits by either party are visible to
 * both. For a binaural update, the selection of the originating side is mirrored onto the other
 * side.
 */
namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Raised when visual cues are updated in response to changes in from user actions
    /// (for example selecting a part on the HAD and having LPP highlight the appropriate regions
    /// on the curve).
    /// </summary>

    using ProFit.Framework.Components;
    using System;
    using System.Collections.Generic;

    public class VisualCuesUpdatedEventArgs : EventArgs
    {
        private readonly FittingSide _Side;
        private readonly FittingSide _SetFromSide;
        /// <summary>
        /// Each of these starting values is replaced by the matching constructor argument, so the
        /// properties return whatever the caller passed, including null.
        /// </summary>
        private readonly Dictionary<FittingSide, List<Int32>> _SelectedIndices = new Dictionary<FittingSide, List<Int32>>();
        private readonly Dictionary<FittingSide, List<Int32>> _HoveredIndices = new Dictionary<FittingSide, List<Int32>>();
        private readonly Dictionary<FittingSide, List<Int32>> _WeakSelectedIndices = new Dictionary<FittingSide, List<Int32>>();
        private readonly List<FrequencyHighlightRange> _HighlightedFrequencyRanges = new List<FrequencyHighlightRange>();

        public VisualCuesUpdatedEventArgs(FittingSide side, FittingSide setFromSide,
            CurveInputLevel curveInputLevel,
            Dictionary<FittingSide, List<Int32>> selectedIndices,
            Dictionary<FittingSide, List<Int32>> hoveredIndices,
            Dictionary<FittingSide, List<Int32>> weakSelectedIndices,
            List<FrequencyHighlightRange> highlightedFrequencyRanges)
        {
            _Side = side;
            _SetFromSide = setFromSide;
            _SelectedIndices = selectedIndices;
            _HoveredIndices = hoveredIndices;
            _WeakSelectedIndices = weakSelectedIndices;
            _HighlightedFrequencyRanges = highlightedFrequencyRanges;
            this.CurveInputLevel = curveInputLevel;

            // When Side is Binaural and SetFromSide is Right, the Left key is set to the same list
            // instance as Right, or the reverse for Left. Both keys then share one list, and the
            // caller's dictionary is changed. Any other SetFromSide leaves it untouched. The
            // originating side's key must exist, or the indexer throws KeyNotFoundException.
            if (_Side == FittingSide.Binaural)
            {
                if (_SetFromSide == FittingSide.Right) _SelectedIndices[FittingSide.Left] = _SelectedIndices[FittingSide.Right];
                else if (_SetFromSide == FittingSide.Left) _SelectedIndices[FittingSide.Right] = _SelectedIndices[FittingSide.Left];
            }
        }

        /// <summary>
        /// Passes null for the highlight ranges, so HighlightedFrequencyRanges is null for args
        /// built this way.
        /// </summary>
        public VisualCuesUpdatedEventArgs(FittingSide side, FittingSide setFromSide,
            CurveInputLevel curveInputLevel,
            Dictionary<FittingSide, List<Int32>> selectedIndices,
            Dictionary<FittingSide, List<Int32>> hoveredIndices,
            Dictionary<FittingSide, List<Int32>> weakSelectedIndices)
            : this(side, setFromSide, curveInputLevel, selectedIndices, hoveredIndices, weakSelectedIndices, null)
            {}

        #region Properties
        public FittingSide Side
        {
            get { return _Side; }
        }

        public FittingSide SetFromSide
        {
            get { return _SetFromSide; }
        }

        public Dictionary<FittingSide, List<Int32>> SelectedIndices
        {
            get { return _SelectedIndices; }
        }

        /// <summary>
        /// These per-side accessors use the dictionary indexer, so they throw KeyNotFoundException
        /// when the caller's dictionary has no entry for that side.
        /// </summary>
        public List<Int32> LeftSelectedIndices
        {
            get { return SelectedIndices[FittingSide.Left]; }
        }

        public List<Int32> RightSelectedIndices
        {
            get { return SelectedIndices[FittingSide.Right]; }
        }

        public Dictionary<FittingSide, List<Int32>> HoveredIndices
        {
            get { return _HoveredIndices; }
        }

        /// <summary>
        /// Same indexer rule as the selected-index accessors.
        /// </summary>
        public List<Int32> LeftHoveredIndices
        {
            get { return HoveredIndices[FittingSide.Left]; }
        }

        public List<Int32> RightHoveredIndices
        {
            get { return HoveredIndices[FittingSide.Right]; }
        }

        public Dictionary<FittingSide, List<Int32>> WeakSelectedIndices
        {
            get { return _WeakSelectedIndices; }
        }

        public List<Int32> LeftWeakSelectedIndices
        {
            get { return WeakSelectedIndices[FittingSide.Left]; }
        }

        public List<Int32> RightWeakSelectedIndices
        {
            get { return WeakSelectedIndices[FittingSide.Right]; }
        }

        public List<FrequencyHighlightRange> HighlightedFrequencyRanges
        {
            get { return _HighlightedFrequencyRanges; }
        }

        public CurveInputLevel CurveInputLevel { get; }


        #endregion
    }
}

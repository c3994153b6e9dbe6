using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    /// <summary>
    /// Exposes one FrequencyRangeMapping per ear and chooses the one for the side currently being
    /// fitted.
    /// </summary>
    public class FrequencyRangeSelectionGridViewModel : BaseNotifyPropertyChanged
    {
        readonly ICurrentSideProvider _currentSideProvider;
        IEnumerable<TextAndToolTip> _modelingLabels;

        #region Constructor(s).

        public FrequencyRangeSelectionGridViewModel(IReadOnlyPair<FrequencyRangeMapping> frequencyRangeMapping, object modelingGridFooterDataContext, ICurrentSideProvider currentSideProvider)
        {
            FrequencyRangeMappingSides = frequencyRangeMapping;
            _currentSideProvider = currentSideProvider;
            ModelingGridFooterDataContext = modelingGridFooterDataContext;
        }

        #endregion

        #region Sub-classes.

        /// <summary>
        /// Class holding text/tooltip pairs for the widths columns - e.g. "I" and the dB equivalent
        /// of "I".
        /// </summary>
        public class TextAndToolTip
        {
            /// <summary>
            /// Gets/sets the text value to display.
            /// </summary>
            public string Text { get; set; }

            /// <summary>
            /// Gets/sets the tooltip value to display.
            /// </summary>
            public object ToolTip { get; set; }
        }

        #endregion

        #region Properties.

        /// <summary>
        /// Reevaluated on every get, so it follows the current side without a change notification
        /// being raised here. When both sides are fitted, the first mapping of the pair is
        /// returned.
        /// </summary>
        public FrequencyRangeMapping FrequencyRangeMapping
        {
            get {
                if (_currentSideProvider.CurrentSide == FittingSide.Binaural)
                    return FrequencyRangeMappingSides.First();
                return FrequencyRangeMappingSides[_currentSideProvider.CurrentSide];
            }
        }

        public IReadOnlyPair<FrequencyRangeMapping> FrequencyRangeMappingSides { get; }

        public bool IsLeftActive => _currentSideProvider.CurrentSide.IsSideIncluded(Side.Left);

        public bool IsRightActive => _currentSideProvider.CurrentSide.IsSideIncluded(Side.Right);

        public object ModelingGridFooterDataContext { get; private set; }

        /// <summary>
        /// Whether the advanced part of the grid is shown; the fine-tuning panel refreshes its selections when it changes.
        /// </summary>
        public bool IsAdvancedViewExpanded
        {
            get { return _isAdvancedViewExpanded; }
            set { SetProperty(ref _isAdvancedViewExpanded, value); }
        }
        private bool _isAdvancedViewExpanded;


        /// <summary>
        /// Raises PropertyChanged only when a different collection instance is assigned.
        /// </summary>
        public IEnumerable<TextAndToolTip> ModelingLabels {
            get { return _modelingLabels; }
            set { SetProperty(ref _modelingLabels, value); }
        }

        #endregion
    }
}

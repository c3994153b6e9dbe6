/*
 * Shared selection state for frequency-range items: a selected flag gated by AllowsSelection and a
 * separate preview flag, both raising change notification through SetProperty.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    public class SelectableBase : BaseNotifyPropertyChanged, ISelectable
    {
        bool _isSelected;
        bool _isSelectionPreviewed;

        #region Constructor(s).

        public SelectableBase()
        {
            AllowsSelection = true;
        }

        #endregion

        #region Properties.

        public bool AllowsSelection { get; set; }

        public bool IsSelected {
            get { return _isSelected; }
            // Assigning true while AllowsSelection is false stores false. Turning AllowsSelection
            // off later does not clear a stored true.
            set { SetProperty(ref _isSelected, value && AllowsSelection); }
        }

        public bool IsSelectionPreviewed {
            get { return _isSelectionPreviewed; }
            set { SetProperty(ref _isSelectionPreviewed, value); }
        }

        #endregion
    }
}

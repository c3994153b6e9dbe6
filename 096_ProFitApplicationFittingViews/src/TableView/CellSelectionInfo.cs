/*
 * Holds one table cell's frequency band and two selection flags, a persistent one and a hover one.
 * A cell counts as selected when either flag is set. Every flag change goes to three listeners:
 * the cell's own SelectedChanged, the owning group's callback given at construction, and the
 * channel-level event.
 */
using System;

namespace ProFit.Application.FittingViews.TableView
{
    public class CellSelectionInfo : IDisposable
    {
        private readonly int _centerFrequency;
        private readonly double _lowFrequency;
        private readonly double _highFrequency;
        private readonly Action _fireParentGroupSelectedChangedAction;
        private bool _selected;
        private bool _hoverSelected;

        public CellSelectionInfo(int index, int centerFrequency, double lowFrequency, double highFrequency,
            Action fireParentGroupSelectedChangedAction)
        {
            Index = index;
            _centerFrequency = centerFrequency;
            _lowFrequency = lowFrequency;
            _highFrequency = highFrequency;
            _fireParentGroupSelectedChangedAction = fireParentGroupSelectedChangedAction;
        }

        public int Index { get; private set; }

        public int CenterFrequency => _centerFrequency;

        public double LowFrequency => _lowFrequency;

        public double HighFrequency => _highFrequency;

        public event Action FireParentChannelSelectedChangedAction;

        public event Action<bool> SelectedChanged;

        public bool Selected
        {
            get
            {
                // Hover counts as selected here, so after Selected = false on a hovered cell this
                // getter still returns true. Only IsHardSelected reports the persistent flag
                // alone.
                return _selected || _hoverSelected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    FireSelectedChangedEvents();
                }
            }
        }

        public bool HoverSelected
        {
            get => _hoverSelected;
            set
            {
                if (_hoverSelected != value)
                {
                    _hoverSelected = value;
                    FireSelectedChangedEvents();
                }
            }
        }

        public bool IsHoverSelectedOnly()
        {
            return _hoverSelected && !_selected;
        }

        public bool IsHardSelected()
        {
            return _selected;
        }

        /// <summary>
        /// The order matters to listeners: the cell's own subscribers see the new state first, then
        /// the group and then the channel recompute from all their cells. The group callback is
        /// invoked without a null check, so it must be supplied.
        /// </summary>
        private void FireSelectedChangedEvents()
        {
            SelectedChanged?.Invoke(Selected);
            _fireParentGroupSelectedChangedAction();
            FireParentChannelSelectedChangedAction?.Invoke();
        }

        public void Dispose()
        {
            SelectedChanged = null;
        }
    }
}

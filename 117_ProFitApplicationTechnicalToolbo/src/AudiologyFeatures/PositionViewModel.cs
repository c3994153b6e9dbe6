/*
 * Wraps one position value of an adjustment. Enabled state and selection are read from the
 * adjustment on every call rather than cached, and selecting a position writes it back into the
 * adjustment's Position, which the adjustment then reports through its PositionChanged event.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public class PositionViewModel<T> : ViewModelBase, IPositionViewModel
    {
        private readonly T _position;
        private readonly IAdjustment<T> _adjustment;

        public string Name { get; }

        public bool IsEnabled => _adjustment.PositionMap[_position].Enabled;

        public bool IsSelected
        {
            get => _adjustment.Position.Equals(_position);
            set
            {
                // Assigning false does nothing, as does assigning true while the adjustment is
                // disabled or already at this position, so a position can only be deselected by
                // selecting another.
                if (value && _adjustment.Enabled && !_adjustment.Position.Equals(_position))
                {
                    _adjustment.Position = _position;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool IsAdjustmentEnabled => _adjustment.Enabled;

        public PositionViewModel(IAdjustment<T> adjustment, T position)
        {
            _position = position;
            _adjustment = adjustment;
            Name = _position.ToString();
        }

        public override string ToString() => Name;
    }
}

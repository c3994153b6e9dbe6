/*
 * Wraps a typed adjustment as a tree node that shows one position view model per entry in the
 * adjustment's ordered position map and mirrors the adjustment's enabled flag and current
 * position. The constructor subscribes to the adjustment's EnabledChanged and PositionChanged
 * events and Dispose unsubscribes them, so an instance that is never disposed stays referenced by
 * its adjustment. Selection is always derived from the positions themselves, each of which
 * compares itself with the adjustment's live position.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

using System.Collections.ObjectModel;
using System.Linq;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public class AdjustmentViewModel<T> : AdjustmentViewModel
    {
        private readonly IAdjustment<T> _adjustment;

        /// <summary>
        /// Chains to the three-argument constructor with a fresh empty collection, so this overload
        /// never leaves Children null.
        /// </summary>
        public AdjustmentViewModel(IAdjustment<T> adjustment, string name) : this(adjustment, name, new ObservableCollection<IFeatureViewModel>()) { }

        public AdjustmentViewModel(IAdjustment<T> adjustment, string name, ObservableCollection<IFeatureViewModel> children)
        {
            Name = name;
            _adjustment = adjustment;
            Children = children;

            foreach (T position in adjustment.PositionMap.OrderedPositions)
                Positions.Add(new PositionViewModel<T>(adjustment, position));

            Enabled = _adjustment.Enabled;

            _adjustment.EnabledChanged += Adjustment_EnabledChanged;
            _adjustment.PositionChanged += Adjustment_PositionChanged;

            // The first position whose IsSelected is true, meaning it equals the adjustment's
            // current position, becomes the initial selection; if none matches it stays null.
            SelectedPositionProtected = Positions.FirstOrDefault(position => position.IsSelected);
        }

        private void Adjustment_EnabledChanged(object sender, System.EventArgs args)
        {
            Enabled = ((IAdjustment<T>)sender).Enabled;
        }

        /// <summary>
        /// Writes the protected field rather than the SelectedPosition setter, so the setter's
        /// enabled check is bypassed and the change notification has to be raised here by hand.
        /// </summary>
        private void Adjustment_PositionChanged(object sender, PositionChangedEventArgs<T> args)
        {
            SelectedPositionProtected = Positions.FirstOrDefault(position => position.IsSelected);
            OnPropertyChanged(nameof(SelectedPosition));
        }

        protected override void Dispose(bool disposing)
        {
            _adjustment.EnabledChanged -= Adjustment_EnabledChanged;
            _adjustment.PositionChanged -= Adjustment_PositionChanged;

            base.Dispose(disposing);
        }
    }
}

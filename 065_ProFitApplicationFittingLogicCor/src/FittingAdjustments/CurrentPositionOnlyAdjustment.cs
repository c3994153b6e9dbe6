/*
 * Mirrors another adjustment's current position as a one-entry adjustment. It listens to the
 * source's PositionChanged and, on each change, rebuilds its single position from the source's
 * current position and label key, then re-raises PositionChanged. The position is always read from
 * the source and cannot be set.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// An adjustment that "snapshots" a source adjustment. This adjustment does NOT support toggling positions (so "Positions" will just contain the single item)
    /// </summary>
    public class CurrentPositionOnlyAdjustment<T> : FittingAdjustmentBase<T>
    {
        /// <summary>
        /// The source holds the real position; this adjustment keeps no independent value of its
        /// own.
        /// </summary>
        private readonly IAdjustment<T> _SourceAdjustment;

        /// <summary> Ctor </summary>
        public CurrentPositionOnlyAdjustment(IAdjustment<T> sourceAdjustment)
        {
            _SourceAdjustment = sourceAdjustment;
            // Without this subscription the single listed position would go stale after the source
            // moves.
            _SourceAdjustment.PositionChanged += SourceAdjustment_PositionChangeAttempted;

            // The base map is null at this point, so this call creates it with one entry keyed by
            // the source's position and labelled from the source's own map entry; null tooltips
            // become empty strings.
            UpdateAvailablePositions(
                new T[] { _SourceAdjustment.Position },
                new string[] { _SourceAdjustment.PositionMap[_SourceAdjustment.Position].LabelStringKey }, null);
        }

        /// <inheritdoc />
        public override T Position
        {
            get => _SourceAdjustment.Position;
            // Any assignment throws, so the position can only move through the source.
            set => throw new System.NotSupportedException();
        }

        private void SourceAdjustment_PositionChangeAttempted(object? sender, PositionChangedEventArgs<T> e)
        {
            // The map is rebuilt first so that PositionChanged listeners already see the new
            // position in the map.
            UpdateAvailablePositions(
                new T[] { _SourceAdjustment.Position },
                new string[] { _SourceAdjustment.PositionMap[_SourceAdjustment.Position].LabelStringKey }, null);

            // Old and new values are both the source's current position, so listeners get no
            // previous value.
            OnPositionChanged(new PositionChangedEventArgs<T>(_SourceAdjustment.Position, _SourceAdjustment.Position));
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Detaching stops the source from calling into this instance after disposal.
            _SourceAdjustment.PositionChanged -= SourceAdjustment_PositionChangeAttempted;
            base.Dispose(disposing);
        }
    }
}

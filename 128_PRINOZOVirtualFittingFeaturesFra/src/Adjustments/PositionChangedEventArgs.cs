/*
 * Event data carrying an adjustment's old and new position plus the deserializing flag passed to
 * the base class. Equality covers all three values, so two notifications of the same change
 * compare equal.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class PositionChangedEventArgs<TPosition> : AdjustmentChangedEventArgs
    {
        public PositionChangedEventArgs(TPosition oldPosition, TPosition newPosition, bool isDeserializing = false)
            : base(isDeserializing)
        {
            OldPosition = oldPosition;
            NewPosition = newPosition;
        }

        public TPosition OldPosition { get; }
        public TPosition NewPosition { get; }

        protected bool Equals(PositionChangedEventArgs<TPosition> other)
        {
            return EqualityComparer<TPosition>.Default.Equals(OldPosition, other.OldPosition) &&
                   EqualityComparer<TPosition>.Default.Equals(NewPosition, other.NewPosition) && IsDeserializing == other.IsDeserializing;
        }

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a derived args instance never equals a base one,
            // even with the same values.
            if (obj.GetType() != GetType()) return false;
            return Equals((PositionChangedEventArgs<TPosition>) obj);
        }

        public override int GetHashCode()
        {
            var hashCode = EqualityComparer<TPosition>.Default.GetHashCode(OldPosition);
            // Mixes the three hashes with the multiplier 397, so equal args give equal hashes; the
            // default comparer handles null positions.
            hashCode = (hashCode * 397) ^ EqualityComparer<TPosition>.Default.GetHashCode(NewPosition);
            return (hashCode * 397) ^ IsDeserializing.GetHashCode();
        }
    }
}

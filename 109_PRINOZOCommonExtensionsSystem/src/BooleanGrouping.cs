using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Extensions.System {
    public partial struct BooleanGrouping<T> : IEquatable<BooleanGrouping<T>> {
        public IReadOnlyList<T> TrueItems { get; }
        public IReadOnlyList<T> FalseItems { get; }

        /// <summary>
        /// Splits the source by the selector, keeping the source order within each group.
        /// </summary>
        public BooleanGrouping(IEnumerable<T> source, Func<T, bool> boolSelector) {
            var trueItems = new List<T>();
            var falseItems = new List<T>();
            foreach (var item in source) {
                (boolSelector(item) ? trueItems : falseItems).Add(item);
            }

            TrueItems = trueItems;
            FalseItems = falseItems;
        }

        /// <summary>
        /// Compares the items in order, not the list references.
        /// </summary>
        public bool Equals(BooleanGrouping<T> other) {
            return TrueItems.SequenceEqual(other.TrueItems) && FalseItems.SequenceEqual(other.FalseItems);
        }

        public override bool Equals(object obj) {
            if (obj is null) {
                return false;
            }

            return obj is BooleanGrouping<T> grouping && Equals(grouping);
        }

        /// <summary>
        /// Hashes the list references, not their contents, so two groupings that are Equals can
        /// still hash differently.
        /// </summary>
        public override int GetHashCode() {
            return ((TrueItems != null ? TrueItems.GetHashCode() : 0) * 397) ^ (FalseItems != null ? FalseItems.GetHashCode() : 0);
        }

        public static bool operator ==(BooleanGrouping<T> left, BooleanGrouping<T> right) {
            return left.Equals(right);
        }

        public static bool operator !=(BooleanGrouping<T> left, BooleanGrouping<T> right) {
            return !left.Equals(right);
        }
    }
}

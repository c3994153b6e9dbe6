/*
 * Holds the two lists produced by partitioning a sequence once with a predicate, and gives the
 * grouping value semantics. Two groupings are equal when their true lists and their false lists
 * hold equal items in the same order. The hash is built from those items, so it agrees with
 * Equals, and the == and != operators defer to Equals.
 */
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
        /// Hashes the items in order, not the list references, consistent with Equals.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                return (HashItems(TrueItems) * 397) ^ HashItems(FalseItems);
            }
        }

        private static int HashItems(IReadOnlyList<T> items) {
            // A default(BooleanGrouping<T>) never ran the constructor, so both lists are null
            // there; such a list hashes as 0.
            if (items == null) {
                return 0;
            }

            unchecked {
                var hash = 17;
                foreach (var item in items) {
                    // Order-sensitive fold: items {a, b} give (17 * 31 + h(a)) * 31 + h(b), and a
                    // null item counts as 0.
                    hash = hash * 31 + (item != null ? EqualityComparer<T>.Default.GetHashCode(item) : 0);
                }

                return hash;
            }
        }

        public static bool operator ==(BooleanGrouping<T> left, BooleanGrouping<T> right) {
            return left.Equals(right);
        }

        public static bool operator !=(BooleanGrouping<T> left, BooleanGrouping<T> right) {
            return !left.Equals(right);
        }
    }
}

/*
 * Holds one or two keys for the same value: a volatile key, a non-volatile key, or both, in which
 * case the value is mirrored. The pair enumerates its keys with the volatile one first.
 * PreferVolatile and PreferNonVolatile fall back to the other slot when their own is empty. Both
 * refuses to answer unless both keys are present. Equality compares the two slots by position.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    /// <summary>
    /// A volatile and/or non-volatile parameter key; mirrored when both are present.
    /// </summary>
    public class MirroredParameterPair : IEnumerable<ParameterKey>, IEquatable<MirroredParameterPair>
    {
        private readonly ParameterKey? _volatileParameter;
        private readonly ParameterKey? _nonVolatileParameter;

        public MirroredParameterPair(ParameterKey volatileParameter, ParameterKey nonVolatileParameter)
        {
            if (volatileParameter == null)
                throw new ArgumentNullException(nameof(volatileParameter));
            if (nonVolatileParameter == null)
                throw new ArgumentNullException(nameof(nonVolatileParameter));
            // A pair must be two parameters or two block references. Mixing the two kinds is
            // rejected, so IsMemoryBlock can read either key.
            if (volatileParameter.IsMemoryBlock != nonVolatileParameter.IsMemoryBlock)
                throw new ArgumentException("Cannot pair keys when one is a parameter and the other is a memory block.", nameof(nonVolatileParameter));

            _volatileParameter = volatileParameter;
            _nonVolatileParameter = nonVolatileParameter;
        }

        /// <summary>
        /// Exactly one slot is filled, chosen by isVolatile. Because of that, IsMirrored is false
        /// and Both throws for a pair built this way.
        /// </summary>
        public MirroredParameterPair(ParameterKey parameter, bool isVolatile)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            if (isVolatile)
                _volatileParameter = parameter;
            else
                _nonVolatileParameter = parameter;
        }

        public IEnumerator<ParameterKey> GetEnumerator() => Enumerable.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// The volatile key comes before the non-volatile key, and an empty slot is skipped.
        /// Enumeration, ToString and Both all rely on this order.
        /// </summary>
        private IEnumerable<ParameterKey> Enumerable
        {
            get
            {
                if (_volatileParameter != null)
                    yield return _volatileParameter;
                if (_nonVolatileParameter != null)
                    yield return _nonVolatileParameter;
            }
        }

        /// <summary>
        /// Returns true if both keys are memory blocks (as opposed to individual parameters).
        /// </summary>
        public bool IsMemoryBlock => PreferVolatile.IsMemoryBlock;

        public bool IsMirrored => _volatileParameter != null && _nonVolatileParameter != null;

        public ParameterKey? Volatile => _volatileParameter;

        public ParameterKey? NonVolatile => _nonVolatileParameter;

        public ParameterKey? PreferVolatile => _volatileParameter ?? _nonVolatileParameter;

        public ParameterKey? PreferNonVolatile => _nonVolatileParameter ?? _volatileParameter;

        public IEnumerable<ParameterKey> Both
        {
            get
            {
                if (!IsMirrored)
                    throw new InvalidOperationException("Both mirrored parameters were requested from a non-mirrored parameter.");
                return Enumerable;
            }
        }

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is MirroredParameterPair other))
                return false;

            // The == here is ParameterKey's operator, so keys are compared by bank, block and
            // name, not by reference. The same key in the volatile slot does not equal it in the
            // non-volatile slot.
            return _volatileParameter == other._volatileParameter
                   && _nonVolatileParameter == other._nonVolatileParameter;
        }

        public bool Equals(MirroredParameterPair? other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other == null)
                return false;

            return _volatileParameter == other._volatileParameter
                   && _nonVolatileParameter == other._nonVolatileParameter;
        }

        public static bool operator ==(MirroredParameterPair? lhs, MirroredParameterPair? rhs)
        {
            if (lhs is null)
                return rhs is null;
            return lhs.Equals(rhs);
        }

        public static bool operator !=(MirroredParameterPair? lhs, MirroredParameterPair? rhs)
        {
            if (lhs is null)
                return rhs is not null;
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// Multiplication binds tighter than ^, so this is (volatileHash * 397) ^ nonVolatileHash.
        /// Swapping the slots therefore usually changes the hash, which matches Equals. An empty
        /// slot counts as 0.
        /// </summary>
        public override int GetHashCode() => (_volatileParameter?.GetHashCode() ?? 0) * 397 ^ (_nonVolatileParameter?.GetHashCode() ?? 0);
        public override string ToString() => string.Join(", ", Enumerable);
    }
}

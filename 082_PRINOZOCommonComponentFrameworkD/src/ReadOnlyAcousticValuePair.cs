/*
 * Holds one parameter value in two forms, digital and acoustic, plus which form is anchored, and
 * compares pairs through a pluggable IEqualityComparer<T>. Equality and hashing use only the two
 * values, so pairs that differ only in AnchoredProperty are equal. The comparer is left out of
 * binary serialization and restored after deserialization. The collection helpers ignore this
 * instance's values: they cast a collection of pairs and project each one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.Common.ComponentFramework.Data
{
    [Serializable]
    public class ReadOnlyAcousticValuePair<T> : IReadOnlyAcousticValuePair<T>, IEquatable<ReadOnlyAcousticValuePair<T>>
    {
        /// <summary>
        /// This field is not serialized; after binary deserialization it is set to the default comparer.
        /// </summary>
        [NonSerialized]
        private IEqualityComparer<T> _equalityComparer;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Runs after binary deserialization, when the non-serialized comparer is null; without
            // it, Equals and GetHashCode would throw NullReferenceException on a deserialized
            // instance.
            _equalityComparer ??= EnumerableUnpackingEqualityComparer<T>.Default;
        }

        /// <summary>
        /// A null comparer falls back to EnumerableUnpackingEqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public ReadOnlyAcousticValuePair(AnchoredAcousticProperty anchoredProperty, T digitalValue, T acousticValue, [CanBeNull] IEqualityComparer<T> equalityComparer = null)
        {
            AnchoredProperty = anchoredProperty;
            DigitalValue = digitalValue;
            AcousticValue = acousticValue;
            _equalityComparer = equalityComparer ?? EnumerableUnpackingEqualityComparer<T>.Default;
        }

        public AnchoredAcousticProperty AnchoredProperty { get; }

        public T AcousticValue { get; }

        public T DigitalValue { get; }

        /// <summary>
        /// Only Acoustic selects AcousticValue; every other AnchoredAcousticProperty value gives
        /// DigitalValue.
        /// </summary>
        public T AnchoredValue => AnchoredProperty == AnchoredAcousticProperty.Acoustic ? AcousticValue : DigitalValue;

        public override string ToString()
        {
            return AcousticValuePair<T>.ToStringShared(DigitalValue, AcousticValue, AnchoredValue);
        }

        public override bool Equals(object obj)
        {
            // The as cast turns null, or any object that is not this pair type, into null, which
            // the typed Equals reports as unequal.
            return Equals(obj as ReadOnlyAcousticValuePair<T>);
        }

        public static bool operator !=(ReadOnlyAcousticValuePair<T> lhs, ReadOnlyAcousticValuePair<T> rhs)
        {
            if (lhs is null)
            {
                return rhs is not null;
            }
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// A null left operand equals only a null right operand; otherwise the left operand's
        /// comparer decides.
        /// </summary>
        public static bool operator ==(ReadOnlyAcousticValuePair<T> lhs, ReadOnlyAcousticValuePair<T> rhs)
        {
            if (lhs is null)
            {
                return rhs is null;
            }
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = _equalityComparer.GetHashCode(DigitalValue);
                result = (result * 397) ^ _equalityComparer.GetHashCode(AcousticValue);
                // The hash leaves out AnchoredProperty, because Equals does not compare it.
                return result;
            }
        }

        public bool Equals(ReadOnlyAcousticValuePair<T> other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other is null)
            {
                return false;
            }
            // Uses this instance's comparer, not the other pair's, for both values.
            return _equalityComparer.Equals(AcousticValue, other.AcousticValue) && _equalityComparer.Equals(DigitalValue, other.DigitalValue);
        }

        // Explicitly-implemented newer interface members
        object IReadOnlyAcousticValuePair.AcousticValue => AcousticValue;

        object IReadOnlyAcousticValuePair.DigitalValue => DigitalValue;

        object IReadOnlyAcousticValuePair.AnchoredValue => AnchoredValue;

        public object ToDigitalCollection(object input)
        {
            return CastToAvpCollection(input).SelectToList(avp => avp.DigitalValue);
        }

        public object ToAcousticCollection(object input)
        {
            return CastToAvpCollection(input).SelectToList(avp => avp.AcousticValue);
        }

        public object ToAnchoredCollection(object input)
        {
            // Chooses each element's value from that element's own AnchoredProperty, matching what
            // AnchoredValue gives for each pair.
            return CastToAvpCollection(input).SelectToList(avp => avp.AnchoredProperty == AnchoredAcousticProperty.Acoustic ? avp.AcousticValue : avp.DigitalValue);
        }

        public object ToReadOnlyModeledCollection(object input)
        {
            return CastToAvpCollection(input);
        }

        /// <summary>
        /// Throws ArgumentException if input is not IEnumerable, and an element that is not an
        /// IReadOnlyAcousticValuePair&lt;T&gt; makes Cast throw InvalidCastException while ToList
        /// runs. ToList materializes the cast, so the result is a separate list.
        /// </summary>
        private static IReadOnlyList<IReadOnlyAcousticValuePair<T>> CastToAvpCollection(object input)
        {
            if (!(input is IEnumerable enumerable))
            {
                throw new ArgumentException(FormattableString.Invariant($"Cannot convert type {input.GetType()} to IEnumerable<IReadOnlyAcousticValuePair<{typeof(T)}>> because it is not a collection."), nameof(input));
            }

            return enumerable.Cast<IReadOnlyAcousticValuePair<T>>().ToList();
        }
    }
}

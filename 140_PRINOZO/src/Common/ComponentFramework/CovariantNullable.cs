/*
 * Value type pairing a value with a HasValue flag, usable with reference and value types alike,
 * with equality and hashing based on both parts.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework
{
    public struct CovariantNullable<T> : ICovariantNullable<T>, IEquatable<CovariantNullable<T>>
    {
        public CovariantNullable(bool hasValue, T value = default(T))
        {
            Value = value;
            HasValue = hasValue;
        }

        public T Value { get; }

        public bool HasValue { get; }

        public bool Equals(CovariantNullable<T> other)
        {
            // Value is compared even when HasValue is false, so new CovariantNullable<int>(false,
            // 1) is not equal to new CovariantNullable<int>(false).
            return HasValue == other.HasValue && EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        public static bool operator ==(CovariantNullable<T> left, CovariantNullable<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CovariantNullable<T> left, CovariantNullable<T> right)
        {
            return !left.Equals(right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            // A boxed instance of a different T, or any other type, returns false.
            return obj is CovariantNullable<T> && Equals((CovariantNullable<T>)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ HasValue.GetHashCode();
                // Value is mixed in only when HasValue is set, so all instances without a value
                // hash alike whatever Value they hold.
                if (HasValue)
                {
                    hashCode = (hashCode * 397) ^ EqualityComparer<T>.Default.GetHashCode(Value);
                }
                return hashCode;
            }
        }
    }
}

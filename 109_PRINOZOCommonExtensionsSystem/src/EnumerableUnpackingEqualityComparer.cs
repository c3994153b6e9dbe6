/*
 * Equality comparer that compares enumerables element by element, in order, and falls back to
 * another comparer for everything else. By default, elements go through this same comparer
 * instantiated for object, so nested sequences are also compared by content. Both comparers sit
 * behind Lazy wrappers, so the default constructor does not touch
 * EnumerableUnpackingEqualityComparer<object>.Default until a comparison or hash needs it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Extensions.System
{
    public class EnumerableUnpackingEqualityComparer<T> : IEqualityComparer<T>
    {
        private static EnumerableUnpackingEqualityComparer<T> _default;

        private readonly Lazy<IEqualityComparer<T>> _fallbackComparerLazy;
        private readonly Lazy<IEqualityComparer<object>> _objectComparerLazy;

        public static IEqualityComparer<T> Default => ThreadSafe.LazyInit(ref _default);

        public EnumerableUnpackingEqualityComparer()
            : this(fallbackComparerLazy: new Lazy<IEqualityComparer<T>>(() => EqualityComparer<T>.Default), objectComparerLazy: new Lazy<IEqualityComparer<object>>(() => EnumerableUnpackingEqualityComparer<object>.Default))
        {
        }

        public EnumerableUnpackingEqualityComparer(IEqualityComparer<T> fallbackComparer, IEqualityComparer<object> objectComparer)
            : this(fallbackComparerLazy: new Lazy<IEqualityComparer<T>>(() => fallbackComparer), objectComparerLazy: new Lazy<IEqualityComparer<object>>(() => objectComparer))
        {
            // These checks run after the chained constructor has already stored the Lazy wrappers,
            // but before the instance is returned.
            fallbackComparer.ThrowIfNull(nameof(fallbackComparer));
            objectComparer.ThrowIfNull(nameof(objectComparer));
        }

        private EnumerableUnpackingEqualityComparer(Lazy<IEqualityComparer<T>> fallbackComparerLazy, Lazy<IEqualityComparer<object>> objectComparerLazy)
        {
            _fallbackComparerLazy = fallbackComparerLazy;
            _objectComparerLazy = objectComparerLazy;
        }

        public bool Equals(T x, T y)
        {
            var xEnumerable = x as IEnumerable;
            var yEnumerable = y as IEnumerable;

            // When T is itself an enumerable type, a one-sided null also goes here, and null then
            // equals only null. Strings implement IEnumerable, so they are compared character by
            // character.
            if ((xEnumerable != null && yEnumerable != null) || typeof(IEnumerable).IsAssignableFrom(typeof(T)))
            {
                return AreEnumerablesEqual(xEnumerable, yEnumerable);
            }

            return _fallbackComparerLazy.Value.Equals(x, y);
        }

        private bool AreEnumerablesEqual(IEnumerable x, IEnumerable y)
        {
            if (x == null || y == null)
            {
                return object.Equals(x, y);
            }

            // Order and length both matter: [1,2] and [2,1] are unequal.
            return x.Cast<object>().SequenceEqual(y.Cast<object>(), _objectComparerLazy.Value);
        }

        public int GetHashCode(T obj)
        {
            var enumerable = obj as IEnumerable;
            return enumerable == null ? _fallbackComparerLazy.Value.GetHashCode(obj) : GetEnumerableHashCode(enumerable);
        }

        private int GetEnumerableHashCode(IEnumerable obj)
        {
            var hash = 0;

            if (obj == null)
            {
                return hash;
            }

            var enumerator = obj.GetEnumerator();

            while (enumerator.MoveNext())
            {
                // The multiply-then-xor by 397 makes the hash depend on element order, matching
                // the order-sensitive Equals. An empty sequence hashes to 0.
                hash = (hash * 397) ^ _objectComparerLazy.Value.GetHashCode(enumerator.Current);
            }

            return hash;
        }
    }
}

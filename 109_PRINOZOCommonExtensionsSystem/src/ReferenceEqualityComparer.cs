/*
 * Compares instances by identity only, ignoring any overridden Equals, and hashes them with
 * RuntimeHelpers.GetHashCode so the same reference always hashes alike.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRINOZO.Common.Extensions.System
{
    public class ReferenceEqualityComparer<T> : EqualityComparer<T>
        where T : class
    {
        private static ReferenceEqualityComparer<T> _defaultComparer;

        public new static IEqualityComparer<T> Default => ThreadSafe.LazyInit(ref _defaultComparer);

        public override bool Equals(T x, T y)
        {
            // With T constrained only to class, == compiles to a reference comparison, so operator
            // overloads on T are not used.
            return x == y;
        }

        public override int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}

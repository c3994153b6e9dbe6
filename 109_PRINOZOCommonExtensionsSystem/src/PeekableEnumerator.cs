using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.Extensions.System {
    /// <summary>
    /// Walks a sequence and lets the caller look at the current item before moving past it.
    /// A new enumerator stands on the first item.
    /// </summary>
    public sealed class PeekableEnumerator<T> {
        private readonly IEnumerator<T> _enumerator;
        private bool _hasNext;

        public PeekableEnumerator(IEnumerable<T> source) {
            _enumerator = source.GetEnumerator();
            _hasNext = _enumerator.MoveNext();
        }

        /// <summary>Whether an item remains at the current position.</summary>
        public bool HasNext() {
            return _hasNext;
        }

        /// <summary>The item at the current position without moving; empty past the end.</summary>
        public OptionalResult<T> TryPeek() {
            return _hasNext ? new OptionalResult<T>(_enumerator.Current) : new OptionalResult<T>();
        }

        /// <summary>Moves past the current item; returns whether another item remains.</summary>
        public bool MoveNext() {
            _hasNext = _hasNext && _enumerator.MoveNext();
            return _hasNext;
        }
    }

    public static class PeekableEnumeratorExtensions {
        public static PeekableEnumerator<T> GetPeekableEnumerator<T>(this IEnumerable<T> source) {
            return new PeekableEnumerator<T>(source.ThrowIfNull(nameof(source)));
        }
    }
}

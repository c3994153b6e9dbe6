/*
 * LINQ-style helpers over IEnumerable: argument guards, concatenation and flattening, partitioning
 * into a BooleanGrouping, and conversions that return the source itself when it already has the
 * wanted type and copy it otherwise. Also provides duplicate detection, a merge intersection of
 * sorted sequences, min/max by key, tolerance-based and lexicographic comparison, an
 * order-sensitive hash, and index searches. Methods written with yield return are deferred, so
 * their argument checks and work run only when the result is enumerated; the private
 * DoubleToleranceComparer backs SequenceEqualWithinTolerance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRINOZO.Common.Extensions.System {
    public static class EnumerableExtensions {
        public static IEnumerable<T> ThrowIfNullOrEmpty<T>(this IEnumerable<T> enumerable, string parameterName) {
            enumerable.ThrowIfNull(parameterName);
            // Any() reads the first item, so a lazy source is started here and again by whoever
            // enumerates the returned value; an empty one throws ArgumentNullException rather than
            // ArgumentException.
            if (!enumerable.Any()) {
                throw new ArgumentNullException(paramName: parameterName, message: "Enumerable cannot be empty");
            }
            return enumerable;
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> first, params IEnumerable<T>[] others) {
            // Because this is an iterator, the null checks run on the first MoveNext, not at the
            // call; a null entry in others throws only after everything before it has been
            // yielded.
            if (others == null) {
                throw new ArgumentNullException(nameof(others));
            }
            foreach (var item in first) {
                yield return item;
            }
            foreach (var other in others) {
                if (other == null) {
                    throw new ArgumentNullException(paramName: nameof(others), message: "One of the other sequences is null.");
                }
                foreach (var item in other) {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// From https://stackoverflow.com/questions/1547476/easiest-way-to-concatenate-arrays
        /// </summary>
        public static T[] Flatten<T>(this IEnumerable<T[]> source) {
            if (source == null) {
                return new T[0];
            }
            // A jagged array is used as is; any other source is materialized once so it can be
            // walked twice, once to size the result and once to copy.
            var arrays = source as T[][] ?? source.ToArray();
            var res = new T[arrays.Sum(a => a.Length)];
            var offset = 0;
            // Arrays {1, 2} and {3} give a length-3 result, with copies made at offsets 0 and 2.
            foreach (var array in arrays) {
                array.CopyTo(res, offset);
                offset += array.Length;
            }
            return res;
        }

        public static BooleanGrouping<T> GroupByBool<T>(this IEnumerable<T> source, Func<T, bool> boolSelector) {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (boolSelector == null)
                throw new ArgumentNullException(nameof(boolSelector));

            // Arguments are checked eagerly, then the BooleanGrouping constructor walks the source
            // once.
            return new BooleanGrouping<T>(source, boolSelector);
        }

        // Not an extension: System.Linq has the same one since .NET 8, and two would make every call ambiguous.
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> enumerable) {
            // Duplicate keys make the LINQ ToDictionary throw ArgumentException.
            return enumerable.ThrowIfNull(nameof(enumerable)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Gets the source as a dictionary or converts it to a dictionary if it's not already one.
        /// Use <see cref="ToDictionary"/> if you don't want to cast the source dictionary and create a new one.
        /// </summary>
        public static Dictionary<TKey, TValue> AsDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> enumerable) {
            // A Dictionary is returned as the same instance, so changes through the result reach
            // the source. The parameterless call binds to the System.Linq overload, since this
            // class's ToDictionary is not an extension.
            return enumerable as Dictionary<TKey, TValue> ?? enumerable.ToDictionary();
        }

        public static string ToHexString(this IEnumerable<byte> inputBytes, string separator = " ") {
            // Each byte becomes two upper-case hex digits, so {0x0A, 0xFF} gives "0A FF" with the
            // default separator.
            return string.Join(separator, inputBytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        public static bool HasDuplicate<T>(this IEnumerable<T> source, out T firstDuplicate) {
            if (source == null) {
                throw new ArgumentNullException(nameof(source));
            }

            var hashSet = new HashSet<T>();

            foreach (var item in source) {
                // Add returns false for an item already seen, so {1, 2, 1, 3} stops at the second
                // 1 without reading 3; an empty or all-distinct source leaves firstDuplicate as
                // default.
                if (!hashSet.Add(item)) {
                    firstDuplicate = item;
                    return true;
                }
            }

            firstDuplicate = default(T);
            return false;
        }

        public static IEnumerable<T> ThrowIfHasDuplicate<T>(this IEnumerable<T> source, string parameterName) {
            // The source is enumerated here and again by the caller of the returned value; a null
            // duplicate becomes empty text in the message.
            if(source.HasDuplicate(out var duplicate)) {
                throw new ArgumentException(parameterName + " values are not unique, " + duplicate + " is duplicated.");
            }

            return source;
        }

        public static HashSet<TResult> ToHashSet<T, TResult>(this IEnumerable<T> enumerable, Func<T, TResult> selector) {
            if (selector == null) {
                throw new ArgumentNullException(nameof(selector), "The selector cannot be null");
            }
            // Equal projected values collapse into one entry; the parameterless ToHashSet binds to
            // System.Linq, as the one below is not an extension.
            return enumerable.Select(selector).ToHashSet();
        }

        // Not an extension: System.Linq has the same one, and two would make every call ambiguous.
        public static HashSet<T> ToHashSet<T>(IEnumerable<T> enumerable) {
            return new HashSet<T>(enumerable);
        }

        public static IReadOnlyList<T> AsReadOnlyList<T>(this IEnumerable<T> enumerable) {
            // An array or list is returned as the same instance, so nothing is copied and later
            // changes to the source show through; anything else is buffered into a new List.
            return enumerable as IReadOnlyList<T> ?? enumerable.ToList();
        }
        
        public static IReadOnlyCollection<T> AsReadOnlyCollection<T>(this IEnumerable<T> enumerable) {
            return enumerable as IReadOnlyCollection<T> ?? enumerable.ToList();
        }

        public static ICollection<T> AsCollection<T>(this IEnumerable<T> enumerable) {
            // An ICollection is returned itself, so adding through the result changes the source,
            // and for an array Add throws NotSupportedException.
            return enumerable as ICollection<T> ?? enumerable.ToList();
        }

        /// <summary>
        /// Merge walk over two sequences that must already be sorted ascending by comparer: the
        /// side with the smaller current item advances, and on a match the item is yielded and both
        /// sides advance. Each sequence is read once, and only as far as needed.
        /// </summary>
        public static IEnumerable<T> IntersectSorted<T>(this IEnumerable<T> enumerable, IEnumerable<T> otherEnumerable, IComparer<T> comparer) {
            if (enumerable == null) {
                throw new ArgumentNullException(nameof(enumerable));
            }

            if (otherEnumerable == null) {
                throw new ArgumentNullException(nameof(otherEnumerable));
            }

            if (comparer == null) {
                throw new ArgumentNullException(nameof(comparer));
            }

            // Both enumerators are disposed when iteration ends or when the consumer disposes the
            // iterator early, as foreach does.
            using (var enumerator = enumerable.GetEnumerator()) {
                using (var otherEnumerator = otherEnumerable.GetEnumerator()) {
                    if (!enumerator.MoveNext()) {
                        yield break;
                    }

                    if (!otherEnumerator.MoveNext()) {
                        yield break;
                    }

                    while (true) {
                        var comparison = comparer.Compare(enumerator.Current, otherEnumerator.Current);
                        if (comparison < 0) {
                            if (!enumerator.MoveNext()) {
                                break;
                            }

                            continue;
                        }
                        if (comparison > 0) {
                            if (!otherEnumerator.MoveNext()) {
                                break;
                            }

                            continue;
                        }

                        var previousValue = enumerator.Current;
                        yield return previousValue;
                        if (!enumerator.MoveNext()) {
                            break;
                        }

                        if (!otherEnumerator.MoveNext()) {
                            break;
                        }

                        // After a match, one further copy of the yielded value in the first
                        // sequence is skipped. With {1, 1, 2} and {1, 2}, 1 is yielded, the second
                        // 1 is skipped, then 2 matches, giving {1, 2}.
                        if (comparer.Compare(enumerator.Current, previousValue) == 0) {
                            if (!enumerator.MoveNext()) {
                                break;
                            }
                        }
                    }
                }
            }
        }

        public static IEnumerable<T> IntersectSorted<T>(this IEnumerable<T> enumerable, IEnumerable<T> otherEnumerable) {
            return enumerable.IntersectSorted(otherEnumerable, Comparer<T>.Default);
        }

        public static IEnumerable<T> ConvertToTypedEnumerable<T>(this IEnumerable enumerable) {
            // Each item goes through Convert.ChangeType with the invariant culture, so "1.5"
            // becomes 1.5 under any current culture; the conversion is deferred, so a failing item
            // throws only when reached.
            return enumerable.Cast<object>().Select(item => (T) Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns the first object selected that has the minimum comparable
        /// representation. 
        /// </summary>
        /// <typeparam name="TObject">The type of the items in the enumerable</typeparam>
        /// <typeparam name="TComparable">The type of the comparison representation</typeparam>
        /// <param name="enumerable">The set of objects to evaluate</param>
        /// <param name="comparableFunc">A function that converts the 
        /// object to the type to compare by</param>
        /// <returns>The object in the enumerable whose comparable representation
        /// is the lowest in the set</returns>
        public static TObject MinObject<TObject, TComparable>(
            this IEnumerable<TObject> enumerable,
            Func<TObject, TComparable> comparableFunc)
            where TObject : class
            where TComparable : IComparable<TComparable> {
            // An empty sequence returns null, because TObject is a class.
            var result = default(TObject);
            var min = default(TComparable);

            using(var enumerator = enumerable.GetEnumerator()) {
                // The first item seeds the minimum, and only a strictly smaller key replaces it,
                // so among ties the earliest wins.
                if(enumerator.MoveNext()) {
                    result = enumerator.Current;
                    min = comparableFunc(result);
                }

                while(enumerator.MoveNext()) {
                    var comparable = comparableFunc(enumerator.Current);
                    if(comparable.CompareTo(min) < 0) {
                        result = enumerator.Current;
                        min = comparable;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first object selected that has the maximum comparable
        /// representation. 
        /// </summary>
        /// <typeparam name="TObject">The type of the items in the enumerable</typeparam>
        /// <typeparam name="TComparable">The type of the comparison representation</typeparam>
        /// <param name="enumerable">The set of objects to evaluate</param>
        /// <param name="comparableFunc">A function that converts the 
        /// object to the type to compare by</param>
        /// <returns>The object in the enumerable whose comparable representation
        /// is the highest in the set</returns>
        public static TObject MaxObject<TObject, TComparable>(
            this IEnumerable<TObject> enumerable,
            Func<TObject, TComparable> comparableFunc)
            where TObject : class
            where TComparable : IComparable<TComparable> {
            var result = default(TObject);
            var max = default(TComparable);

            using(var enumerator = enumerable.GetEnumerator()) {
                // Mirror of MinObject: strict greater-than keeps the earliest of equal maxima, and
                // an empty sequence gives null.
                if(enumerator.MoveNext()) {
                    result = enumerator.Current;
                    max = comparableFunc(result);
                }

                while(enumerator.MoveNext()) {
                    var comparable = comparableFunc(enumerator.Current);
                    if(comparable.CompareTo(max) > 0) {
                        result = enumerator.Current;
                        max = comparable;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A double-specific sequence equality method that takes a tolerance.
        /// </summary>
        /// <param name="sequence1">The first sequence</param>
        /// <param name="sequence2">The second sequence</param>
        /// <param name="tolerance">The +/- tolerance range for item equality</param>
        public static bool SequenceEqualWithinTolerance(
            this IEnumerable<double> sequence1,
            IEnumerable<double> sequence2,
            double tolerance = DoubleExtensions.DefaultEpsilon) {
            // Lengths must match too, as with SequenceEqual; items pair up by position.
            return sequence1.SequenceEqual(
                sequence2,
                new DoubleToleranceComparer(tolerance));
        }

        // Performs a lexicographic comparison of two IEnumerables
        public static int Compare<T>(this IEnumerable<T> first,
            IEnumerable<T> second)
            where T : IComparable<T> {
            if(first == null || second == null) {
                // The non-generic Comparer.Default orders null before any sequence and makes two
                // nulls equal.
                return Comparer.Default.Compare(first, second);
            }

            var comparer = Comparer<T>.Default;

            var compareResult = 0;
            using(var a = first.GetEnumerator())
            using(var b = second.GetEnumerator()) {
                // Items are compared pairwise until one pair differs. A sequence that runs out
                // first is the smaller, so {1, 2} < {1, 2, 3} and {1, 3} > {1, 2, 5}.
                while(compareResult == 0) {
                    var aC = a.MoveNext();
                    var bC = b.MoveNext();
                    if(!aC && !bC) {
                        return 0;
                    }

                    if(aC != bC) {
                        return aC ? 1 : -1;
                    }

                    compareResult = comparer.Compare(a.Current, b.Current);
                }
            }

            return compareResult;
        }

        /// <summary>
        /// A plain call x.GetHashCode() binds to object.GetHashCode, since instance methods win
        /// over extensions; this one is reached by a static call or with an explicit type argument.
        /// </summary>
        public static int GetHashCode<T>(this IEnumerable<T> self) {
            if(self == null) {
                return 0;
            }
            
            const int fiftyThousandPrime = 16769023;
            // Order-sensitive: each item folds in as (current * 397) ^ hash, so {a, b} and {b, a}
            // usually differ; an empty sequence gives the seed.
            return self.Aggregate(fiftyThousandPrime, (current, t) => (current * 397) ^ t.GetHashCode());
        }

        public static T[] AsArray<T>(this IEnumerable<T> enumerable, int? expectedLength = null) {
            enumerable.ThrowIfNull(nameof(enumerable));

            // An array is returned as the same instance, not copied. An ICollection is copied by
            // its Count, and expectedLength is only used for other sequences.
            if(enumerable is T[] array) {
                return array;
            }

            if(enumerable is ICollection<T> collection) {
                var data = new T[collection.Count];
                collection.CopyTo(data, 0);
                return data;
            }

            if(!expectedLength.HasValue) {
                return enumerable.ToArray();
            }

            return enumerable.ToArray(expectedLength.Value);
        }

        public static T[] ToArray<T>(this IEnumerable<T> enumerable, int expectedLength) {
            if(enumerable is ICollection<T> collection) {
                var data = new T[collection.Count];
                collection.CopyTo(data, 0);
                return data;
            }

            expectedLength.ThrowIfNegative(nameof(expectedLength));
            var expectedIndex = 0;

            var result = new T[expectedLength];
            foreach(var item in enumerable) {
                // The check runs before each store against the count the store would reach, so
                // with expectedLength 3 a fourth item fails it at expectedIndex + 1 = 4, before
                // writing past the array.
                expectedLength.ThrowIfLessThan(nameof(expectedLength), expectedIndex + 1);
                result[expectedIndex++] = item;
            }

            // After the loop the length is checked against the number of items read, so a sequence
            // shorter than expectedLength fails here.
            expectedLength.ThrowIfGreaterThan(nameof(expectedLength), expectedIndex);
            return result;
        }

        public static List<T> AsList<T>(this IEnumerable<T> enumerable, int? minimumCapacity = null) {
            enumerable.ThrowIfNull(nameof(enumerable));

            // A List is returned as the same instance; minimumCapacity only affects a newly built
            // list.
            if(enumerable is List<T> list) {
                return list;
            }

            if(!minimumCapacity.HasValue) {
                return enumerable.ToList();
            }

            return enumerable.ToList(minimumCapacity.Value);
        }

        public static List<T> ToList<T>(this IEnumerable<T> enumerable, int minimumCapacity) {
            // The capacity only preallocates: AddRange grows the list past it when the source is
            // longer, and a negative capacity makes the List constructor throw
            // ArgumentOutOfRangeException.
            var list = new List<T>(minimumCapacity);
            list.AddRange(enumerable);
            return list;
        }

        public static IEnumerable<int> IndexesWhere<T>(this IEnumerable<T> source, Func<T, bool> predicate) {
            // Positions are zero-based over the whole sequence, so {5, 8, 9} with an odd test
            // yields 0 and 2; nothing runs until enumeration.
            var index = 0;
            foreach(var item in source) {
                if(predicate(item)) {
                    yield return index;
                }
                index++;
            }
        }

        public static bool IsSubsetOf<T>(this IEnumerable<T> subset, IEnumerable<T> other) {
            // Intersect removes duplicates, so it is compared with the distinct items of the
            // subset.
            var subsetCollection = subset.AsCollection();
            // AsCollection buffers a lazy subset once, since it is read twice here. For example,
            // subset {1, 1, 2} against {2, 3, 1} gives an intersection of 2 items and 2 distinct
            // subset items, so true; an empty subset gives true.
            return other.Intersect(subsetCollection).Count() == subsetCollection.Distinct().Count();
        }

        public static bool TryFindFirstIndexWhere<T>(this IEnumerable<T> source, Func<T, bool> predicate, out int index) {
            source.ThrowIfNull(nameof(source));
            predicate.ThrowIfNull(nameof(predicate));

            // Returns from inside the loop on the first index, so the source is read only up to
            // the first match; -1 signals no match.
            foreach (var foundIndex in source.IndexesWhere(predicate)) {
                index = foundIndex;
                return true;
            }

            index = -1;
            return false;
        }

        private class DoubleToleranceComparer : IEqualityComparer<double> {
            private readonly double _positiveTolerance;

            public DoubleToleranceComparer(double tolerance) {
                // The absolute value lets a negative tolerance work, and DefaultEpsilon is added
                // so a difference equal to the tolerance still passes: with 0.1, 1.1 - 1.0 is
                // 0.10000000000000009, just above 0.1 but under 0.1 + 1e-15.
                _positiveTolerance = Math.Abs(tolerance) + DoubleExtensions.DefaultEpsilon;
            }

            public bool Equals(double x, double y) =>
                Math.Abs(x - y) < _positiveTolerance;

            public int GetHashCode(double obj) =>
                // Since we aren't using any equality comparison that uses this method,
                // this is fairly safe.
                throw new NotImplementedException();
        }
    }
}

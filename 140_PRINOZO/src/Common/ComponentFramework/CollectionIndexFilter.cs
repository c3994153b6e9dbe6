using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Wrapper around an <see cref="IReadOnlyList{T}"/> that can be used to filter the collection returned
    /// via an enumerator.
    /// </summary>
    /// <typeparam name="T">The collection element type.</typeparam>
    /// <remarks>
    /// Useful if you want to iterate over a bunch of items with very selective criteria.
    /// Removing results from a collection is typically expensive given that you need to copy
    /// the entire structure. Instead this allows you to instead specify a list of indices 
    /// that are allowed or can keep the filter set small and enumerate it. The decision of
    /// allow / disallow should be up to your particular system and so long as the indices
    /// specified are a valid subset of the unfiltered collection you should be fine.
    /// </remarks>
    public class CollectionIndexFilter<T> : IEnumerable<T>
    {
        /// <summary>
        /// Indices are not checked against the collection; an index outside 0..Count-1 only fails
        /// when the enumerator reaches it.
        /// </summary>
        public CollectionIndexFilter(ImmutableHashSet<int> indices, IReadOnlyList<T> unfilteredCollection)
        {
            Indices = indices;
            UnfilteredCollection = unfilteredCollection;
        }

        public CollectionIndexFilter(IReadOnlyList<T> unfilteredCollection)
        {
            // Selects every element. For example, Count 3 gives the indices {0, 1, 2}.
            Indices = ImmutableHashSet.CreateRange(Enumerable.Range(0, unfilteredCollection.Count));
            UnfilteredCollection = unfilteredCollection;
        }

        public ImmutableHashSet<int> Indices { get; }
        public IReadOnlyList<T> UnfilteredCollection { get; }

        public IEnumerator<T> GetEnumerator()
        {
            // ImmutableHashSet has no defined order, so elements are not guaranteed to come out in
            // list order.
            foreach(var i in Indices)
            {
                yield return UnfilteredCollection[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Inverts a filter (the results not returned by the enumerator are those in the set and
        /// those not in the set are provided by the enumerator).
        /// </summary>
        /// <returns>A new <see cref="CollectionIndexFilter{T}"/> that is composed of the values
        /// in the current <see cref="UnfilteredCollection"/> that were excluded by the current <see cref="Indices"/>.</returns>
        /// <remarks>The cost of the invertion is O(m) where m is the number of elements in the <see cref="UnfilteredCollection"/>.</remarks>
        public CollectionIndexFilter<T> Invert()
        {
            var set = ImmutableHashSet.CreateBuilder<int>();
            for (int idx = 0; idx < UnfilteredCollection.Count; idx++)
            {
                // Every index not in the current set is selected. For example, Count 4 with {1, 3}
                // gives {0, 2}.
                if (!Indices.Contains(idx))
                {
                    set.Add(idx);
                }
            }

            return new CollectionIndexFilter<T>(set.ToImmutable(), UnfilteredCollection);
        }

        /// <summary>
        /// Gets the set union of the indices selected between two CollectionIndexFilters.
        /// </summary>
        /// <param name="other">The other CollectionIndexFilter</param>
        /// <returns>A new CollectionIndexFilter that is the union of <see cref="Indices"/> and <see cref="other"/></returns>
        /// <exception cref="InvalidOperationException">When the <see cref="UnfilteredCollection"/> differs between the two collection filters.</exception>
        public CollectionIndexFilter<T> UnionWith(CollectionIndexFilter<T> other)
        {
            // Indices only make sense against the same list instance, so reference equality is
            // required; an equal but separate list is rejected.
            if(!object.ReferenceEquals(other.UnfilteredCollection, UnfilteredCollection))
            {
                throw new InvalidOperationException("Cannot union filtered collections from different base collections.");
            }

            return new CollectionIndexFilter<T>(Indices.Union(other.Indices), UnfilteredCollection);
        }

        /// <summary>
        /// Gets the set intersection of the indices selected between two CollectionIndexFilters.
        /// </summary>
        /// <param name="other">The other CollectionIndexFilter</param>
        /// <returns>A new CollectionIndexFilter that is the intersection of <see cref="Indices"/> and <see cref="other"/></returns>
        /// <exception cref="InvalidOperationException">When the <see cref="UnfilteredCollection"/> differs between the two collection filters.</exception>
        public CollectionIndexFilter<T> IntersectWith(CollectionIndexFilter<T> other)
        {
            // Same rule as UnionWith: both filters must share the very same base list instance.
            if (!object.ReferenceEquals(other.UnfilteredCollection, UnfilteredCollection))
            {
                throw new InvalidOperationException("Cannot intersect filtered collections from different base collections.");
            }

            return new CollectionIndexFilter<T>(Indices.Intersect(other.Indices), UnfilteredCollection);
        }

        /// <summary>
        /// Creates a new collection index filter with only those entries from the specified collection
        /// that match the provided predicate.
        /// </summary>
        /// <param name="collection">The collection to apply the filter on.</param>
        /// <param name="predicate">The predicate that will evaluate each entry in the collection to determine whether
        /// or not it should exist in the filtered collection.</param>
        /// <returns>A new collection index filter for 'collection' that contains only the subset of 'collection' entries
        /// that pass the provided predicate.</returns>
        /// <remarks>The cost of this operation is O(m) where m is the number of elements in <see cref="UnfilteredCollection"/></remarks>
        public static CollectionIndexFilter<T> CreateByPredicate(IReadOnlyList<T> collection, Func<T, bool> predicate)
        {
            var builder = ImmutableHashSet.CreateBuilder<int>();
            // Each element is tested once, in list order, and matching positions are recorded.
            for(int i = 0; i < collection.Count; i++)
            {
                if(predicate(collection[i]))
                {
                    builder.Add(i);
                }
            }

            return new CollectionIndexFilter<T>(builder.ToImmutable(), collection);
        }

        /// <summary>
        /// Decreases the filter criteria to only those entries that pass the provided predicate.
        /// </summary>
        /// <param name="predicate">The predicate to apply on each entry in the collection.</param>
        /// <remarks>The cost of this operation depends on the lesser of either the number of entries
        /// matching the current filter criteria or the number of elements in the <see cref="UnfilteredCollection"/></remarks>
        public CollectionIndexFilter<T> FilterFurtherByPredicate(Func<T, bool> predicate)
        {
            var builder = ImmutableHashSet.CreateBuilder<int>();
            // Only already selected indices are tested, so the result is always a subset of the
            // current filter.
            foreach(var idx in Indices)
            {
                if(predicate(UnfilteredCollection[idx]))
                {
                    builder.Add(idx);
                }
            }

            return new CollectionIndexFilter<T>(builder.ToImmutable(), UnfilteredCollection);
        }   
    }
}

using System;
using System.Threading.Tasks;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Extensions for setting the values of <see cref="IPair{T}"/> objects sided objects.
    /// </summary>
    public static class PairExtensions
    {
        /// <summary>
        /// Sets the values on the <see cref="IPair{T}"/> at the provided side. 
        /// </summary>
        /// <param name="pair">The pair to modify.</param>
        /// <param name="side">The side to modify.</param>
        /// <param name="sideFactory">The factory function to use to create the values.</param>
        /// <typeparam name="T">The object type of the pair.</typeparam>
        public static void SetValuesOnSide<T>(this IPair<T> pair, FittingSide side, Func<Dormerex2Side, T> sideFactory)
        {
            // Sides not included keep their current values.
            if (side.IsSideIncluded(Dormerex2Side.Left))
            {
                pair.Left = sideFactory(Dormerex2Side.Left);
            }

            if (side.IsSideIncluded(Dormerex2Side.Right))
            {
                pair.Right = sideFactory(Dormerex2Side.Right);
            }
        }

        /// <summary>
        /// Executes a function for each side asynchronously. The right side is completed first, then the left side.
        /// </summary>
        /// <param name="pair">The pair to act on.</param>
        /// <param name="action">The action to take for each side.</param>
        /// <typeparam name="T">The type of the objects in the <see cref="IReadOnlyPair{T}"/>.</typeparam>
        public static async Task ForEachSideAsync<T>(this IReadOnlyPair<T> pair, Func<T, Dormerex2Side, Task> action)
        {
            // Sides come from SupportedSide, so a side holding a default value is skipped; Right
            // is awaited fully before Left starts.
            if (pair.SupportedSide.IsSideIncluded(Dormerex2Side.Right))
            {
                await action(pair.Right, Dormerex2Side.Right)
                    .ConfigureAwait(false);
            }

            if (pair.SupportedSide.IsSideIncluded(Dormerex2Side.Left))
            {
                await action(pair.Left, Dormerex2Side.Left)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Converts the objects in the <see cref="IReadOnlyPair{T}"/> to a new type using the supplied converter. The conversion is run for each side separately, Left first then Right.
        /// </summary>
        /// <param name="pair">The pair to act on.</param>
        /// <param name="converter">The converter to act on each object in the pair.</param>
        /// <typeparam name="TInput">The type of the objects in the initial <see cref="IReadOnlyPair{T}"/>.</typeparam>
        /// <typeparam name="T">The type of the objects in the output <see cref="IReadOnlyPair{T}"/>.</typeparam>
        /// <returns>A <see cref="IReadOnlyPair{T}"/> containing objects of type <typeparamref name="T"/>.</returns>
        public static async Task<IReadOnlyPair<T>> ConvertAsync<TInput, T>(this IReadOnlyPair<TInput> pair, Func<TInput, Dormerex2Side, Task<T>> converter)
        {
            var left = default(T);
            var right = default(T);
            
            // Left completes before Right starts; a skipped side stays default(T).
            if (pair.SupportedSide.IsSideIncluded(Dormerex2Side.Left))
            {
                left = await converter(pair.Left, Dormerex2Side.Left)
                    .ConfigureAwait(false);
            }

            if (pair.SupportedSide.IsSideIncluded(Dormerex2Side.Right))
            {
                right = await converter(pair.Right, Dormerex2Side.Right)
                    .ConfigureAwait(false);
            }

            return new Pair<T>(left, right);
        }
        
        /// <summary>
        /// Converts the objects in the <see cref="IReadOnlyPair{T}"/> to a new type using the supplied converter. The conversion is run for each side in parallel.
        /// </summary>
        /// <param name="pair">The pair to act on.</param>
        /// <param name="converter">The converter to act on each object in the pair.</param>
        /// <typeparam name="TInput">The type of the objects in the initial <see cref="IReadOnlyPair{T}"/>.</typeparam>
        /// <typeparam name="T">The type of the objects in the output <see cref="IReadOnlyPair{T}"/>.</typeparam>
        /// <returns>A <see cref="IReadOnlyPair{T}"/> containing objects of type <typeparamref name="T"/>.</returns>
        public static async Task<IReadOnlyPair<T>> ConvertInParallelAsync<TInput, T>(this IReadOnlyPair<TInput> pair, Func<TInput, Dormerex2Side, Task<T>> converter)
        {
            Task<T> leftTask = null;
            Task<T> rightTask = null;
            
            if (pair.SupportedSide.IsSideIncluded(Dormerex2Side.Left))
            {
                // Both conversions are started before any await, so they run at the same time.
                leftTask = converter(pair.Left, Dormerex2Side.Left);
            }

            if (pair.SupportedSide.IsSideIncluded(Dormerex2Side.Right))
            {
                rightTask = converter(pair.Right, Dormerex2Side.Right);
            }

            // Missing sides are filled with completed default tasks so the array order stays Left,
            // Right.
            var results = await Task.WhenAll(leftTask ?? Task.FromResult(default(T)), rightTask ?? Task.FromResult(default(T)))
                .ConfigureAwait(false);

            return new Pair<T>(results[0], results[1]);
        }
        
        /// <summary>
        /// Zips two <see cref="IReadOnlyPair{T}"/> together using the provided zipper for each respective side.
        /// </summary>
        /// <param name="pair1">The first pair to zip.</param>
        /// <param name="pair2">The second pair to zip.</param>
        /// <param name="zipper">The zipper function that combines the two values from each respective side.</param>
        /// <typeparam name="T1">The type of the first pair.</typeparam>
        /// <typeparam name="T2">The type of the second pair.</typeparam>
        /// <typeparam name="TOutput">The type that the zipper function produces.</typeparam>
        /// <returns>A new pair containing the object returned by the zipper function described above.</returns>
        public static IReadOnlyPair<TOutput> ZipPair<T1, T2, TOutput>(
            this IReadOnlyPair<T1> pair1,
            IReadOnlyPair<T2> pair2,
            Func<T1, T2, TOutput> zipper)
        {
            // Both sides are always zipped, including empty ones, so the zipper must accept
            // default values.
            return Pair.Create(side => zipper(pair1[side], pair2[side]));
        }

        /// <summary>
        /// Triggers the actions on each object in the provided pair. This allows the adapter to control the event registration for each object in a pair without requiring the sub classes to do this for each event necessary.
        /// </summary>
        /// <param name="pair">The pair to construct the event adapter for.</param>
        /// <param name="attach">The attachment action.</param>
        /// <param name="detach">The detachment action.</param>
        /// <typeparam name="T">The type of the objects in the pair.</typeparam>
        /// <typeparam name="TEventArgs">The generic type of the event.</typeparam>
        /// <returns>A new <see cref="SidedEventAdapter{T,TEventArgs}"/>.</returns>
        public static SidedEventAdapter<T, TEventArgs> ManageEventPair<T, TEventArgs>(
            this IReadOnlyPair<T> pair,
            Action<T, EventHandler<TEventArgs>> attach,
            Action<T, EventHandler<TEventArgs>> detach)
            where TEventArgs : EventArgs
        {
            return new SidedEventAdapter<T, TEventArgs>(pair, attach, detach);
        }

        /// <summary>
        /// Triggers the actions on each object in the provided pair. This allows the adapter to control the event registration for each object in a pair without requiring the sub classes to do this for each event necessary.
        /// </summary>
        /// <param name="pair">The pair to construct the event adapter for.</param>
        /// <param name="attach">The attachment action.</param>
        /// <param name="detach">The detachment action.</param>
        /// <typeparam name="T">The type of the objects in the pair.</typeparam>
        /// <returns>A new <see cref="SidedEventAdapter{T}"/>.</returns>
        public static SidedEventAdapter<T> ManageEventPair<T>(
            this IReadOnlyPair<T> pair,
            Action<T, EventHandler> attach,
            Action<T, EventHandler> detach)
        {
            return new SidedEventAdapter<T>(pair, attach, detach);
        }
        
        /// <summary>
        /// Unions objects preserving the second object..
        /// </summary>
        public static IReadOnlyPair<T> UnionPreserveOther<T>(this IReadOnlyPair<T> thisPair, IReadOnlyPair<T> otherPair)
        {
            var resultPair = new Pair<T>();
            // The other pair is applied second, so its non-null sides overwrite this pair's; null
            // sides never overwrite.
            thisPair.ForEachSide((value, side) => { resultPair[side] = value; });
            otherPair.ForEachSide((value, side) => { resultPair[side] = value; });
            return resultPair;
        }
        
        /// <summary>
        /// Unions objects preserving the first object.
        /// </summary>
        public static IReadOnlyPair<T> UnionPreserveThis<T>(this IReadOnlyPair<T> thisPair, IReadOnlyPair<T> otherPair)
        {
            // The arguments are swapped so this pair's non-null sides are the ones written last.
            return UnionPreserveOther(otherPair, thisPair);
        }
    }
}

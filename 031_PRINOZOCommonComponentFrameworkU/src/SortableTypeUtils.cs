using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Ordering is by runtime type, not by item. Once any item of a type has been processed, every
    /// dependency on that type counts as met.
    /// </summary>
    public static class SortableTypeUtils
    {
        /// <summary>
        /// Processes a set of <see cref="ISortableByType"/> items. Since an item might rely on another item being processed first,
        /// all relationships are calculated, whereas the root nodes are processed first.
        /// </summary>
        /// <typeparam name="T">The type to process.</typeparam>
        /// <param name="items">A set of items to process.</param>
        /// <param name="action">The action to perform for every item.</param>
        /// <param name="notifyProgress">The action to notify the progress. The first parameter is number of processed items, the second - the total amount of items to process.</param>
        public static void ProcessSortableTypes<T>(this IEnumerable<T> items,
                                                   Action<T> action,
                                                   Action<int, int> notifyProgress = null)
            where T : ISortableByType
        {
            var processedServiceTypes = new HashSet<Type>();
            // A snapshot is taken first so the input is enumerated only once, and items can be
            // rotated to the back of the queue.
            var itemsToProcess = new Queue<T>(items);

            int totalItemsCount = itemsToProcess.Count;

            notifyProgress?.Invoke(0, totalItemsCount);

            // Dependencies on types that are not in the input are ignored instead of blocking
            // forever.
            var allTypes = new HashSet<Type>(itemsToProcess.Select(f => f.GetType()));

            int processedItemsSinceLastProcessing = 0;
            while (itemsToProcess.Count > 0)
            {
                // If a whole pass through the remaining queue makes no progress, no later pass can
                // either. That means a cycle, or a dependency on an unprocessed type that never
                // arrives.
                if (processedItemsSinceLastProcessing >= itemsToProcess.Count)
                {
                    throw new InvalidDataException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Infinite loop is detected. Items can be not processed. The following items have a circular dependency: {0}.",
                            string.Join(", ", itemsToProcess.Select(p => p.GetType().FullName))));
                }

                T item = itemsToProcess.Dequeue();

                // Self-dependency and duplicate types count as a cycle, because a type is only
                // added after its first item has been processed.
                if (item.NeedsToRunAfter == null || item.NeedsToRunAfter.Where(t => allTypes.Contains(t)).All(t => processedServiceTypes.Contains(t)))
                {
                    action(item);
                    processedServiceTypes.Add(item.GetType());
                    processedItemsSinceLastProcessing = 0;

                    // Reports how many items are done so far. For example, with 5 items, the third
                    // success reports (3, 5).
                    notifyProgress?.Invoke(
                        totalItemsCount - itemsToProcess.Count,
                        totalItemsCount);
                }
                else
                {
                    itemsToProcess.Enqueue(item);
                    // Deferring increases the stall counter. Any success resets it, so each
                    // successful item allows another full pass.
                    processedItemsSinceLastProcessing++;
                }
            }
        }

        /// <summary>
        /// Processes a set of <see cref="ISortableByType"/> items. Since an item might rely on another item being processed first,
        /// all relationships are calculated, whereas the root nodes are processed first. Awaits all the tasks produced by the action within the loop. 
        /// </summary>
        /// <typeparam name="T">The type to process.</typeparam>
        /// <param name="items">A set of items to process.</param>
        /// <param name="action">The asynchronous action to perform for every item.</param>
        /// <returns>A <see cref="Task"/> that can be awaited.</returns>
        public static async Task ProcessSortableTypesAsync<T>(this IEnumerable<T> items,
                                                              Func<T, Task> action)
            where T : ISortableByType
        {
            var processedServiceTypes = new HashSet<Type>();
            var itemsToProcess = new Queue<T>(items);

            var allTypes = new HashSet<Type>(itemsToProcess.Select(f => f.GetType()));

            int processedItemsSinceLastProcessing = 0;
            while (itemsToProcess.Count > 0)
            {
                if (processedItemsSinceLastProcessing >= itemsToProcess.Count)
                {
                    throw new InvalidDataException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Infinite loop is detected. Items can be not processed. The following items have a circular dependency: {0}.",
                            string.Join(", ", itemsToProcess.Select(p => p.GetType().FullName))));
                }

                T current = itemsToProcess.Dequeue();

                if (current.NeedsToRunAfter == null || current.NeedsToRunAfter.Where(t => allTypes.Contains(t)).All(t => processedServiceTypes.Contains(t)))
                {
                    // Items are processed one by one. Each action is awaited before the next item
                    // is examined, so there is no parallelism.
                    await action(current).ConfigureAwait(false);

                    processedServiceTypes.Add(current.GetType());
                    processedItemsSinceLastProcessing = 0;
                }
                else
                {
                    itemsToProcess.Enqueue(current);
                    processedItemsSinceLastProcessing++;
                }
            }
        }
    }
}

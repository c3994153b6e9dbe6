/*
 * Checks the retry service, the shared application cache and the ordering of sortable items.
 * CountingDelayService counts delays instead of waiting, so retry checks run at once and can count
 * the pauses between attempts. Caches are looked up by name in one process-wide ApplicationCache,
 * so each check uses its own name to stay apart from the others.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework.Utils.Caching;
using Xunit;

namespace ProFit.Tests.ComponentFramework
{
    /// <summary>
    /// The utilities the device and fitting code leans on: retries, the shared caches, and the
    /// ordering of sub-services.
    /// </summary>
    public class ComponentFrameworkUtilsTests
    {
        private sealed class CountingDelayService : IDelayService
        {
            /// <summary>
            /// Counts every requested delay, synchronous or asynchronous, without waiting.
            /// </summary>
            public int Delays;

            public void Delay(TimeSpan timeout) => Delays++;

            public Task DelayAsync(TimeSpan delay)
            {
                Delays++;
                return Task.CompletedTask;
            }

            public Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken) => DelayAsync(delay);
        }

        [Fact]
        public async Task RetryRepeatsFailedAttemptsUntilOneSucceeds()
        {
            var delays = new CountingDelayService();
            var retry = new RetryService(delays);
            var attemptsSeen = new List<uint>();

            // Attempts are numbered from 1. Attempt 1 throws, attempt 2 returns false and attempt
            // 3 returns true, so three attempts run.
            var result = await retry.AttemptAsync(async (attempt, elapsed) =>
            {
                attemptsSeen.Add(attempt);
                await Task.Yield();
                if (attempt == 1)
                {
                    throw new IOException("no reply");
                }

                return attempt == 3;
            }, 5, null, TimeSpan.FromMilliseconds(500));

            Assert.True(result.Success);
            Assert.Equal(new uint[] { 1, 2, 3 }, attemptsSeen);
            // A delay comes between attempts but not after the successful one: three attempts give
            // two delays.
            Assert.Equal(2, delays.Delays);
        }

        [Fact]
        public async Task RetryThatNeverSucceedsThrowsOrReportsTheLastFailure()
        {
            var retry = new RetryService(new CountingDelayService());
            // With throwing turned off, the result reports failure, the number of attempts made
            // and the last exception.
            var unsuccessful = await retry.AttemptAsync(() => throw new IOException("no reply"), 3, null, throwExceptionIfUnsuccessful: false);
            Assert.False(unsuccessful.Success);
            Assert.Equal(3u, unsuccessful.Attempts);
            Assert.IsType<IOException>(unsuccessful.Exception);

            // Four attempts that all return false end in TimeoutException.
            Assert.Throws<TimeoutException>(() => retry.Attempt(() => false, 4, TimeSpan.Zero));
            // The success argument sets which return value counts as success, so returning false
            // succeeds at once.
            Assert.True(retry.Attempt(() => false, 1, TimeSpan.Zero, success: false).Success);
        }

        [Fact]
        public void CacheKeepsItsCapacityAndForgetsFailedEntries()
        {
            // The name keeps this cache apart from others in the shared ApplicationCache; its
            // capacity is 2.
            var cache = ApplicationCache.Common.GetCache<int, string>(nameof(CacheKeepsItsCapacityAndForgetsFailedEntries), 2);
            cache.AddOrGetExisting(1, () => "one");
            cache.AddOrGetExisting(2, () => "two");
            // An existing key returns its stored value, and the new factory is not used.
            Assert.Equal("two", cache.AddOrGetExisting(2, () => "other"));
            cache.AddOrGetExisting(3, () => "three");

            // The oldest entry was evicted to stay within the capacity.
            Assert.False(cache.TryGetValue(1, out _));
            Assert.True(cache.TryGetValue(3, out _));

            // A failing factory surfaces as InvalidOperationException and stores nothing, so the
            // next call for key 4 runs its factory.
            Assert.Throws<InvalidOperationException>(() => cache.AddOrGetExisting(4, () => throw new IOException()));
            Assert.Equal("four", cache.AddOrGetExisting(4, () => "four"));
        }

        [Fact]
        public void RaisingTheCacheVersionGivesANewCache()
        {
            var name = nameof(RaisingTheCacheVersionGivesANewCache);
            // The same name and version find the stored value again. A new version gives an empty
            // cache under the same name.
            ApplicationCache.Common.GetCache<int, string>(name, version: 1).AddOrGetExisting(7, () => "old");

            Assert.Equal("old", ApplicationCache.Common.GetCache<int, string>(name, version: 1).AddOrGetExisting(7, () => "new"));
            Assert.Equal("new", ApplicationCache.Common.GetCache<int, string>(name, version: 2).AddOrGetExisting(7, () => "new"));
        }

        private class First : ISortableByType
        {
            /// <summary>
            /// null means the item has no prerequisites.
            /// </summary>
            public IReadOnlyList<Type> NeedsToRunAfter => null;
        }

        private class Second : ISortableByType
        {
            public IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(First) };
        }

        private class Third : ISortableByType
        {
            public IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(Second) };
        }

        private class CycleA : ISortableByType
        {
            public IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(CycleB) };
        }

        private class CycleB : ISortableByType
        {
            public IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(CycleA) };
        }

        [Fact]
        public void SortableItemsRunAfterTheirPrerequisitesAndCyclesAreReported()
        {
            var order = new List<string>();
            // The items are given in reverse order and are still processed in dependency order.
            new ISortableByType[] { new Third(), new Second(), new First() }.ProcessSortableTypes(item => order.Add(item.GetType().Name));
            Assert.Equal(new[] { "First", "Second", "Third" }, order);

            // Two types that each need the other cannot be ordered, and this is reported as
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new ISortableByType[] { new CycleA(), new CycleB() }.ProcessSortableTypes(item => { }));
        }
    }
}

/*
 * Tests the weak-event helpers. The first test holds a WeakMulticastDelegate through a ref field
 * that Add and Remove replace, and it fires the delegate. The second subscribes a listener through
 * WeakDelegate, lets it be collected, and checks that a sweep empties the event.
 */
using Shared.Framework.Components;
using Xunit;

namespace ProFit.Tests.WeakEvents
{
    /// <summary>Weak events, as the communications adapter raises connection changes through them.</summary>
    public class WeakEventTests
    {
        private sealed class Listener
        {
            public readonly List<string> Heard = new();

            public void OnChanged(object sender, EventArgs e) => Heard.Add((string)sender);
        }

        private sealed class Source
        {
            public event EventHandler Changed;

            /// <summary>
            /// Counts the delegates on the event, or zero when it is null, so the test can see a
            /// subscription disappear.
            /// </summary>
            public int Subscribers => Changed?.GetInvocationList().Length ?? 0;
        }

        [Fact]
        public void HandlersAreCalledOnceEachUntilRemovedAndTheEmptyEventIsDropped()
        {
            WeakMulticastDelegate<EventHandler> changed = null;
            var first = new Listener();
            var second = new Listener();
            WeakMulticastDelegate<EventHandler>.Add(ref changed, first.OnChanged);
            // Adding the same handler twice is expected to leave one entry, because first.Heard
            // gets "connected" only once.
            WeakMulticastDelegate<EventHandler>.Add(ref changed, first.OnChanged);
            WeakMulticastDelegate<EventHandler>.Add(ref changed, second.OnChanged);

            changed.Invoke("connected", EventArgs.Empty);
            WeakMulticastDelegate<EventHandler>.Remove(ref changed, first.OnChanged);
            changed.Invoke("disconnected", EventArgs.Empty);

            Assert.Equal(new[] { "connected" }, first.Heard);
            Assert.Equal(new[] { "connected", "disconnected" }, second.Heard);
            WeakMulticastDelegate<EventHandler>.Remove(ref changed, second.OnChanged);
            // Removing the last handler must set the field back to null rather than leave an empty
            // delegate.
            Assert.Null(changed);
        }

        /// <summary>
        /// Keeps the listener local out of the test's frame, so after return nothing but the weak
        /// subscription refers to it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static WeakReference SubscribeAListener(Source source)
        {
            var listener = new Listener();
            WeakDelegate<EventHandler>.Add(source, "Changed", listener.OnChanged);
            return new WeakReference(listener);
        }

        [Fact]
        public void AnEventSubscriptionOfACollectedListenerIsTakenOffTheEventBySweep()
        {
            var source = new Source();
            var listener = SubscribeAListener(source);
            Assert.Equal(1, source.Subscribers);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The forced collection frees the listener, and this sweep must then remove its stale
            // handler from Source.Changed.
            WeakDelegate.Collect();

            Assert.False(listener.IsAlive);
            Assert.Equal(0, source.Subscribers);
        }
    }
}

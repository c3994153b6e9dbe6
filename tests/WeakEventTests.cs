/*
 * Checks WeakMulticastDelegate, whose static Add and Remove update an event field passed by
 * reference, using listeners that record each call's sender string.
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

        [Fact]
        public void HandlersAreCalledOnceEachUntilRemovedAndTheEmptyEventIsDropped()
        {
            WeakMulticastDelegate<EventHandler> changed = null;
            var first = new Listener();
            var second = new Listener();
            WeakMulticastDelegate<EventHandler>.Add(ref changed, first.OnChanged);
            // Adding the same handler again does not make it run twice: first records connected
            // only once.
            WeakMulticastDelegate<EventHandler>.Add(ref changed, first.OnChanged);
            WeakMulticastDelegate<EventHandler>.Add(ref changed, second.OnChanged);

            changed.Invoke("connected", EventArgs.Empty);
            // One Remove takes first out entirely although it was added twice.
            WeakMulticastDelegate<EventHandler>.Remove(ref changed, first.OnChanged);
            changed.Invoke("disconnected", EventArgs.Empty);

            Assert.Equal(new[] { "connected" }, first.Heard);
            Assert.Equal(new[] { "connected", "disconnected" }, second.Heard);
            WeakMulticastDelegate<EventHandler>.Remove(ref changed, second.OnChanged);
            // Removing the last handler sets the field back to null rather than leaving an empty
            // delegate.
            Assert.Null(changed);
        }
    }
}

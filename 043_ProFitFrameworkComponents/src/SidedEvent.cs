using System;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// A generic event class that allows subclasses to identify the side of the ear that invoked the event.
    /// </summary>
    /// <typeparam name="TEventArgs">The type of the original event arguments.</typeparam>
    public class SidedEvent<TEventArgs> : EventArgs where TEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SidedEvent{TEventArgs}"/> object.
        /// </summary>
        /// <param name="originalEvent">The event in the original context.</param>
        /// <param name="side">The side that this event belongs to in the pair.</param>
        public SidedEvent(TEventArgs originalEvent, Dormerex2Side side)
        {
            // Side records which source raised the event, since both sources share one event type.
            OriginalEvent = originalEvent;
            Side = side;
        }

        /// <summary>
        /// Gets the original event this is originating from.
        /// </summary>
        public TEventArgs OriginalEvent { get; }

        /// <summary>
        /// The side that this event belongs to in the pair.
        /// </summary>
        public Dormerex2Side Side { get; }
    }
}

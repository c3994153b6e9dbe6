/*
 * Merges one event from a left and a right source object into a single SidedEvent whose arguments
 * carry the side that raised it. The caller supplies attach and detach delegates that subscribe a
 * plain EventHandler to a source. The adapter is subscribed to its sources only while SidedEvent
 * has a handler, attaching when the first arrives and detaching when the last leaves. Subscription
 * changes and source swaps run under one lock so the attached state follows the handler list.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace ProFit.Framework.Components
{
    public class SidedEventAdapter<T>
    {
        private readonly Action<T, EventHandler> _attach;
        private readonly Action<T, EventHandler> _detach;
        private readonly object _lock = new object();

        public event EventHandler<SidedEvent<EventArgs>> SidedEvent
        {
            add
            {
                lock (_lock)
                {
                    if (_sidedEvent == null)
                        AttachSides(_sourceObjects);

                    _sidedEvent += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    _sidedEvent -= value;

                    if (_sidedEvent == null)
                        DetachSides(_sourceObjects);
                }
            }
        }

        private event EventHandler<SidedEvent<EventArgs>> _sidedEvent;

        private readonly Pair<T> _sourceObjects = new Pair<T>();

        public SidedEventAdapter(IReadOnlyPair<T> values, Action<T, EventHandler> attach, Action<T, EventHandler> detach)
        {
            _attach = attach;
            _detach = detach;
            // The constructor runs while no handler exists, so this only stores the sources;
            // nothing is attached until the first subscriber.
            UpdateSourceObjects(FittingSide.Binaural, values);
        }

        public void UpdateSourceObjects(FittingSide updateSides, IReadOnlyPair<T> newValues)
        {
            if (newValues == null)
                throw new ArgumentNullException(nameof(newValues), 
                    "Cannot update source objects with a null pair");

            lock (_lock)
            {
                // Only the sides being replaced are detached from their old sources and
                // re-attached to the new ones, and only while handlers are listening; the other
                // side keeps its subscription.
                if (_sidedEvent != null)
                    DetachSides(_sourceObjects.ViewFrom(updateSides));

                foreach (var side in updateSides.GetSingleDormerex2SideIterator())
                {
                    _sourceObjects[side] = newValues[side];
                }

                if (_sidedEvent != null)
                    AttachSides(_sourceObjects.ViewFrom(updateSides));
            }
        }

        private void AttachSides(IReadOnlyPair<T> attachTo)
        {
            attachTo.ForEachSide((source, side) => {
                    if(side == Side.Left)
                        _attach(source, LeftSide_OriginalEvent);
                    else if(side == Side.Right)
                        _attach(source, RightSide_OriginalEvent);
                }
            );
        }

        private void DetachSides(IReadOnlyPair<T> detachFrom)
        {
            detachFrom.ForEachSide((source, side) => {
                    if(side == Side.Left)
                        _detach(source, LeftSide_OriginalEvent);
                    else if(side == Side.Right)
                        _detach(source, RightSide_OriginalEvent);
                }
            );
        }

        /// <summary>
        /// Wraps the original arguments with Side.Left and passes the sender through unchanged.
        /// </summary>
        private void LeftSide_OriginalEvent(object sender, EventArgs args)
        {
            _sidedEvent?.Invoke(sender, new SidedEvent<EventArgs>(args, Side.Left));
        }

        private void RightSide_OriginalEvent(object sender, EventArgs args)
        {
            _sidedEvent?.Invoke(sender, new SidedEvent<EventArgs>(args, Side.Right));
        }
    }
}

using System;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Provides a class to adapt event subscriptions from a sided object to event subscriptions that are themselves sided.
    /// </summary>
    /// <typeparam name="T">The sided object type.</typeparam>
    /// <typeparam name="TEventArgs">The event type given to event handlers of <typeparamref name="T"/>.</typeparam>
    /// <remarks>This class also has support for allowing the sourceObjects to be switched without losing event handlers.</remarks>
    public class SidedEventAdapter<T, TEventArgs> where TEventArgs : EventArgs
    {
        /// <summary>
        /// Attaches a side event handler to a source object.
        /// </summary>
        private readonly Action<T, EventHandler<TEventArgs>> _attach;
        
        /// <summary>
        /// Detaches a side event handler from a source object.
        /// </summary>
        private readonly Action<T, EventHandler<TEventArgs>> _detach;

        /// <summary>
        /// Raised when the original event of either source object fires, together with the side it came from.
        /// </summary>
        public event EventHandler<SidedEvent<TEventArgs>> SidedEvent
        {
            add
            {
                lock (_lock)
                {
                    // The sources are attached only when the first handler is added, so there is
                    // no subscription while nobody listens.
                    if (_sidedEvent == null)
                    {
                        AttachSides(_sourceObjects);
                    }
                    _sidedEvent += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    _sidedEvent -= value;
                    // Detaches once the last handler is removed; a later add attaches again.
                    if (_sidedEvent == null)
                    {
                        DetachSides(_sourceObjects);
                    }
                }
            }
        }
        private event EventHandler<SidedEvent<TEventArgs>> _sidedEvent;

        /// <summary>
        /// The internal sourceObjects container.
        /// </summary>
        private readonly Pair<T> _sourceObjects = new();
        
        private readonly object _lock = new();
        
        /// <summary>
        /// Creates a new instance of the <see cref="SidedEventAdapter{T, TEventArgs}"/> class.
        /// </summary>
        /// <param name="values">The default pair of objects to use as the source objects.</param>
        /// <param name="attach">The attachment action.</param>
        /// <param name="detach">The detachment action.</param>
        public SidedEventAdapter(IReadOnlyPair<T> values, Action<T, EventHandler<TEventArgs>> attach, Action<T, EventHandler<TEventArgs>> detach)
        {
            _attach = attach;
            _detach = detach;
            // The event is still null here, so this only stores the sources without attaching.
            UpdateSourceObjects(FittingSide.Binaural, values);
        }

        /// <summary>
        /// Allows the caller to update the current source object without interrupting event subscriptions.
        /// </summary>
        /// <param name="updateSides">The sides to update.</param>
        /// <param name="newValues">The new pair of objects to use.</param>
        public void UpdateSourceObjects(FittingSide updateSides, IReadOnlyPair<T> newValues)
        {
            if (newValues == null)
            {
                throw new ArgumentNullException(nameof(newValues), "Cannot update source objects with a null pair");
            }
            
            lock (_lock)
            {
                // Old objects are detached before replacement so no handler is left on an object
                // the adapter no longer tracks.
                if (_sidedEvent != null)
                {
                    DetachSides(_sourceObjects.ViewFrom(updateSides));
                }
            
                foreach (var side in updateSides.GetSingleDormerex2SideIterator())
                {
                    // Null new values are stored too, and ForEachSide later skips them when
                    // attaching.
                    _sourceObjects[side] = newValues[side];
                }

                if (_sidedEvent != null)
                {
                    AttachSides(_sourceObjects.ViewFrom(updateSides));
                }
            }
        }
        
        /// <summary>
        /// Attaches to each object in the pair.
        /// </summary>
        private void AttachSides(IReadOnlyPair<T> attachTo)
        {
            attachTo.ForEachSide((source, side) =>
            {
                switch (side)
                {
                    case Dormerex2Side.Left:
                        // Each side gets its own fixed handler so detach can remove exactly the
                        // delegate that was attached.
                        _attach.Invoke(source, LeftSide_OriginalEvent); break;
                    case Dormerex2Side.Right:
                        _attach.Invoke(source, RightSide_OriginalEvent); break;
                }
            });
        }

        /// <summary>
        /// Detaches to each object in the pair. 
        /// </summary>
        private void DetachSides(IReadOnlyPair<T> detachFrom)
        {
            detachFrom.ForEachSide((source, side) =>
            {
                switch (side)
                {
                    case Dormerex2Side.Left:
                        _detach.Invoke(source, LeftSide_OriginalEvent); break;
                    case Dormerex2Side.Right:
                        _detach.Invoke(source, RightSide_OriginalEvent); break;
                }
            });
        }

        private void LeftSide_OriginalEvent(object sender, TEventArgs args)
        {
            // The sender stays the original source; the side is carried in the args.
            _sidedEvent?.Invoke(sender, new SidedEvent<TEventArgs>(args, Dormerex2Side.Left));
        }

        private void RightSide_OriginalEvent(object sender, TEventArgs args)
        {
            _sidedEvent?.Invoke(sender, new SidedEvent<TEventArgs>(args, Dormerex2Side.Right));
        }
    }
}

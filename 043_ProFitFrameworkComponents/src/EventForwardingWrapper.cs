using System;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// A wrapper class around an EventHandler.  The main way to use this
    /// class is to implement an event as:
    /// <code>
    /// public event EventHandler SomeEvent
    /// {
    ///    add => _eventForwardingWrapper.Event += value;
    ///    remove => _eventForwardingWrapper.Event -= value;
    /// }
    /// </code>
    /// The underlying event is forwarded to the wrapped event.  This is useful when
    /// some work needs to be done when the first event handler subscribes, and when
    /// the last event handler unsubscribes.
    /// </summary>
    public class EventForwardingWrapper
    {
        /// <summary>
        /// The object that forwards the event that this wrapper represents.
        /// </summary>
        private object _forwarder;

        /// <summary>
        /// Behavior to perform when the first event handler subscribes
        /// </summary>
        private Action<EventHandler> _onFirstSubscriber;

        /// <summary>
        /// Behavior to perform when the last event handler unsubscribes.
        /// </summary>
        private Action<EventHandler> _onLastUnsubscriber;

        /// <summary>
        /// The underlying event that holds the subscribed handlers.
        /// </summary>
        private event EventHandler _event;

        /// <summary>
        /// Locking object for the event.
        /// </summary>
        private object _eventLock = new object();

        /// <summary>
        /// The number of objects that are subscribed to the Event
        /// </summary>
        private int _subcriberCount;

        /// <summary>
        /// </summary>
        /// <param name="forwarder">
        /// Reference to the object that will be subscribed to the wrapper event.
        /// </param>
        /// <param name="onFirstSubscriber">
        /// Behavior to occur when the first event subscribes.  The Action is intended to
        /// subscribe to the publishing event as an action like:
        /// <code>
        /// (handler) => publishingEvent += handler
        /// </code>
        /// </param>
        /// <param name="onLastUnsubscriber">
        /// Behavior to occur when the last event unsubscribes.  The action is intended to
        /// unsubscribe to the publishing event as an action like:
        /// <code>
        /// (handler) => publishingEvent -= handler
        /// </code>
        /// </param>
        public EventForwardingWrapper(object forwarder, Action<EventHandler> onFirstSubscriber, Action<EventHandler> onLastUnsubscriber)
        {
            // Handlers receive this object as their sender instead of the publisher that raised
            // the event.
            _forwarder = forwarder;
            _onFirstSubscriber = onFirstSubscriber;
            _onLastUnsubscriber = onLastUnsubscriber;
        }

        /// <summary>
        /// One handler instance is attached to the publisher and fans each raise out to all
        /// subscribers.
        /// </summary>
        private void WrappedEventHandler(object sender, EventArgs e)
        {
            // The delegate is copied first so that a concurrent unsubscribe between the check and
            // the call cannot cause a null call.
            var eventHandler = _event;
            if (eventHandler != null)
            {
                eventHandler(this._forwarder, e);
            }
        }

        /// <summary>
        /// The event that the event handler subscribes to.  Subscribing the first
        /// handler and unsubscribing the last one hooks and unhooks the publishing event.
        /// </summary>
        public event EventHandler Event
        {
            add
            {
                lock (_eventLock)
                {
                    // The publisher is hooked only on the change from zero to one subscriber, so
                    // it always holds a single wrapped handler.
                    if (this._subcriberCount == 0)
                    {
                        // Hooking happens inside the lock, so a concurrent add cannot hook the
                        // publisher twice.
                        _onFirstSubscriber(this.WrappedEventHandler);
                    }

                    this._subcriberCount++;
                    this._event += value;
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    // The count drops even if the handler was never added, so an unmatched remove
                    // drives it negative and the publisher is never unhooked again.
                    this._subcriberCount--;
                    this._event -= value;
                    // The publisher is unhooked only when the count returns to zero, and the next
                    // add hooks it again.
                    if (this._subcriberCount == 0)
                    {
                        this._onLastUnsubscriber(this.WrappedEventHandler);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A wrapper class around an EventHandler.  The main way to use this
    /// class is to implement an event as:
    /// <code>
    /// public event EventHandler&lt;EventArgsType&gt; SomeEvent
    /// {
    ///    add => _eventForwardingWrapper.Event += value;
    ///    remove => _eventForwardingWrapper.Event -= value;
    /// }
    /// </code>
    /// The underlying event is forwarded to the wrapped event.  This is useful when
    /// some work needs to be done when the first event handler subscribes, and when
    /// the last event handler unsubscribes.
    /// </summary>
    /// <typeparam name="TEventArgs">
    /// A type that is derived from EventArgs to use as the EventArgs in the wrapped event.
    /// </typeparam>
    public class EventForwardingWrapper<TEventArgs>
        where TEventArgs : EventArgs
    {
        /// <summary>
        /// The object that forwards the event that this wrapper represents.
        /// </summary>
        private object _forwarder;

        /// <summary>
        /// Behavior to perform when the first event handler subscribes
        /// </summary>
        private Action<EventHandler<TEventArgs>> _onFirstSubscriber;

        /// <summary>
        /// Behavior to perform when the last event handler unsubscribes.
        /// </summary>
        private Action<EventHandler<TEventArgs>> _onLastUnsubscriber;

        /// <summary>
        /// The underlying event that holds the subscribed handlers.
        /// </summary>
        private event EventHandler<TEventArgs> _event;

        /// <summary>
        /// Locking object for the event.
        /// </summary>
        private object _eventLock = new object();

        /// <summary>
        /// The number of objects that are subscribed to the Event
        /// </summary>
        private int _subcriberCount;

        /// <summary>
        /// </summary>
        /// <param name="forwarder">
        /// Reference to the object that will be subscribed to the wrapper event.
        /// </param>
        /// <param name="onFirstSubscriber">
        /// Behavior to occur when the first event subscribes.  The Action is intended to
        /// subscribe to the publishing event as an action like:
        /// <code>
        /// (handler) => publishingEvent += handler
        /// </code>
        /// </param>
        /// <param name="onLastUnsubscriber">
        /// Behavior to occur when the last event unsubscribes.  The action is intended to
        /// unsubscribe to the publishing event as an action like:
        /// <code>
        /// (handler) => publishingEvent -= handler
        /// </code>
        /// </param>
        public EventForwardingWrapper(object forwarder, Action<EventHandler<TEventArgs>> onFirstSubscriber, Action<EventHandler<TEventArgs>> onLastUnsubscriber)
        {
            _forwarder = forwarder;
            _onFirstSubscriber = onFirstSubscriber;
            _onLastUnsubscriber = onLastUnsubscriber;
        }

        /// <summary>
        /// Same forwarding as the non-generic wrapper: the event arguments pass through unchanged
        /// and the sender is replaced by _forwarder.
        /// </summary>
        private void WrappedEventHandler(object sender, TEventArgs e)
        {
            var eventHandler = _event;
            if (eventHandler != null)
            {
                eventHandler(this._forwarder, e);
            }
        }

        /// <summary>
        /// The event that the event handler subscribes to.  Subscribing the first
        /// handler and unsubscribing the last one hooks and unhooks the publishing event.
        /// </summary>
        public event EventHandler<TEventArgs> Event
        {
            add
            {
                lock (_eventLock)
                {
                    // Only the first subscriber hooks the publisher, and this happens under the
                    // lock, so two concurrent adds cannot hook it twice.
                    if (this._subcriberCount == 0)
                    {
                        _onFirstSubscriber(this.WrappedEventHandler);
                    }

                    this._subcriberCount++;
                    this._event += value;
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    // An unmatched remove makes the count negative, after which the publisher is
                    // never unhooked.
                    this._subcriberCount--;
                    this._event -= value;
                    if (this._subcriberCount == 0)
                    {
                        // This is the same method-group delegate that was added, so the
                        // publisher's -= removes it.
                        this._onLastUnsubscriber(this.WrappedEventHandler);
                    }
                }
            }
        }
    }
}

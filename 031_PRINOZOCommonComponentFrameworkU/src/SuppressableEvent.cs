using System;
using System.Collections.Generic;
using System.Reflection;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Listens to an event of an object, found by name, and hands each raise on through
    /// <see cref="WrappedObjectEvent"/>. While a transaction is open the raises are held back and handed on once,
    /// together, when the outermost transaction ends.
    /// </summary>
    public class SuppressableEvent<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly object _syncRoot = new object();
        private readonly List<TEventArgs> _suppressedEventArgs = new List<TEventArgs>();
        private int _transactionDepth;

        public SuppressableEvent(object wrappedObject, string eventName, BindingFlags bindingFlags)
        {
            wrappedObject.ThrowIfNull(nameof(wrappedObject));
            var eventInfo = wrappedObject.GetType().GetEvent(eventName.ThrowIfNull(nameof(eventName)), bindingFlags)
                ?? throw new ArgumentException($"{wrappedObject.GetType().Name} has no event {eventName}.", nameof(eventName));
            var handler = new EventHandler<TEventArgs>(OnWrappedEvent);
            var addMethod = eventInfo.GetAddMethod(nonPublic: true);
            addMethod.Invoke(wrappedObject, new object[] { handler });
        }

        /// <summary>
        /// Raised with the arguments of one raise of the wrapped event, or of all raises held back by a transaction.
        /// </summary>
        public event EventHandler<SuppressableEventArgs<TEventArgs>> WrappedObjectEvent;

        /// <summary>
        /// True while a transaction is open.
        /// </summary>
        public bool CurrentlySuppressing
        {
            get
            {
                lock (_syncRoot)
                {
                    return _transactionDepth > 0;
                }
            }
        }

        /// <summary>
        /// Holds back the raises of the wrapped event until the returned object (and every transaction begun
        /// inside it) is disposed.
        /// </summary>
        public IDisposable BeginTransaction()
        {
            lock (_syncRoot)
            {
                _transactionDepth++;
            }

            return new Transaction(this);
        }

        private void OnWrappedEvent(object sender, TEventArgs e)
        {
            lock (_syncRoot)
            {
                if (_transactionDepth > 0)
                {
                    _suppressedEventArgs.Add(e);
                    return;
                }
            }

            WrappedObjectEvent?.Invoke(this, new SuppressableEventArgs<TEventArgs>(new[] { e }));
        }

        private void EndTransaction()
        {
            TEventArgs[] suppressed;
            lock (_syncRoot)
            {
                if (--_transactionDepth > 0 || _suppressedEventArgs.Count == 0)
                {
                    return;
                }

                suppressed = _suppressedEventArgs.ToArray();
                _suppressedEventArgs.Clear();
            }

            WrappedObjectEvent?.Invoke(this, new SuppressableEventArgs<TEventArgs>(suppressed));
        }

        private sealed class Transaction : IDisposable
        {
            private SuppressableEvent<TEventArgs> _owner;

            public Transaction(SuppressableEvent<TEventArgs> owner) => _owner = owner;

            public void Dispose()
            {
                _owner?.EndTransaction();
                _owner = null;
            }
        }
    }
}

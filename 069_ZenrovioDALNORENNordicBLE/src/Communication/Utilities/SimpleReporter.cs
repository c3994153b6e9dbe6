/*
 * Keeps a set of IProgress listeners under one lock and reports each value to all of them; a
 * listener registered twice still receives each report once.
 */
using System;
using System.Collections.Generic;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities
{
    public class SimpleReporter<T> : IReporter<T>
    {

        private HashSet<IProgress<T>> _subscribedEndpoints = new HashSet<IProgress<T>>();
        private object _setLock = new object();
        #region IReporter<T>
        public void RegisterIProgress(IProgress<T> progress)
        {

            lock (_setLock)
            {
                if (_subscribedEndpoints.Contains(progress))
                {
                    return;
                }
                _subscribedEndpoints.Add(progress);
            }
        }

        public void RemoveIProgress(IProgress<T> progress)
        {
            lock (_setLock)
            {
                _subscribedEndpoints.Remove(progress);
            }
        }

        public bool AnyListenersRegistered()
        {
            lock (_setLock)
            {
                return _subscribedEndpoints.Count > 0;
            }
        }

        /// <summary>
        /// The lock is held while listeners run, so other threads that register or remove wait
        /// until reporting ends. A listener that changes the set from inside Report on the same
        /// thread breaks the enumeration with an exception.
        /// </summary>
        public virtual void ReportToRegisteredListeners(T progEvent)
        {
            lock (_setLock)
            {
                foreach (var listener in _subscribedEndpoints)
                {
                    listener?.Report(progEvent);
                }
            }
        }
        #endregion
    }
}

/*
 * Counts calls under a lock and reports when a preset number of calls has been made since
 * construction or the last Reset.
 */
using System;

namespace ProFit.Framework.Components
{
    public class BasicCountingSynchronizer
    {
        private readonly object _lockObject = new object();
        private readonly int _defaultCount;
        private int _currentCount;

        public BasicCountingSynchronizer(int callCount)
        {
            if (callCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(callCount), "Call count must be greater than zero.");
            }

            _defaultCount = callCount;
            _currentCount = callCount;
        }

        /// <summary>
        /// Each call lowers the count by one; with callCount 2 the first call returns false, the
        /// second true, and any further call also true until Reset.
        /// </summary>
        public bool CallCountReached()
        {
            lock (_lockObject)
            {
                Math.Max(_currentCount--, 0);
                return _currentCount <= 0;
            }
        }

        public void Reset()
        {
            lock (_lockObject)
            {
                _currentCount = _defaultCount;
            }
        }
    }
}

/*
 * Reports, under a lock, when both left and right have called in since the last Reset.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Components
{
    public class BasicBinauralSynchronizer
    {
        private readonly IPair<bool> _calledForSide;
        private readonly object _lockObject = new object();

        public BasicBinauralSynchronizer()
        {
            _calledForSide = new Pair<bool>();
        }

        public bool BothSidesCalled(Side side)
        {
            lock (_lockObject)
            {
                // The flag is never cleared here, so once both sides are marked every later call
                // returns true until Reset.
                _calledForSide[side] = true;
                return _calledForSide.Left && _calledForSide.Right;
            }
        }

        public void Reset()
        {
            lock (_lockObject)
            {
                _calledForSide.SetValues(false, false);
            }
        }
    }
}

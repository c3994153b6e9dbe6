using System.Collections.Generic;
using System.Linq;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// This is the dirty value tracker for a collection of values or objects.
    /// </summary>
    public class DirtyValueTrackerCollection : IDirtyValueTracker
    {
        /// <summary>
        /// The children are copied into a list at construction, so later changes to the source
        /// sequence are not tracked.
        /// </summary>
        private IList<IDirtyValueTracker> _dirtyValueTrackers;

        /// <summary>
        /// Intizies a new instance of the value tracker with a collection of values.
        /// </summary>
        /// <param name="childValueTrackers"></param>
        public DirtyValueTrackerCollection(IEnumerable<IDirtyValueTracker> childValueTrackers)
        {
            _dirtyValueTrackers = childValueTrackers.ToList();
        }

        /// <summary>
        /// A bool that tells you if any part of the collection has been modified.
        /// </summary>
        public bool Dirty => _dirtyValueTrackers.Any(x => x.Dirty);

        /// <summary>
        /// Set/reset the values in the collection to the existing values in the collection.
        /// </summary>
        public void UpdateWithCurrentValue()
        {
            // Every child takes its own current value as the new baseline; nothing is rolled back.
            foreach(var dirtyValueTracker in _dirtyValueTrackers)
            {
                dirtyValueTracker.UpdateWithCurrentValue();
            }
        }
    }
}

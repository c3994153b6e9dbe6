using System.Collections.Generic;
using System.Linq;

namespace ProFit.Controls.General.WPF.Behaviors
{
    /// <summary>
    /// This class builds a wrapper around List of WeakReference types.
    /// </summary>
    public class WeakList<T> where T : class
    {
        /// <summary>
        /// Holds targets weakly, so items can be collected without being removed; dead entries are
        /// pruned only on Add.
        /// </summary>
        private List<System.WeakReference> _InnerList = new List<System.WeakReference>();
        public void Add(T t)
        {
            this.CleanupList();
            this._InnerList.Add(new System.WeakReference(t));
        }

        public void Remove(T t)
        {
            // Compares by reference; entries whose target has been collected are left for the next
            // Add to prune.
            this._InnerList.RemoveAll(weakRef => weakRef.Target == t);
        }

        /// <summary>
        /// Runs over a snapshot of live targets taken at call time, so later changes do not affect
        /// the result.
        /// </summary>
        public IEnumerable<T> Where(System.Func<T, bool> func)
        {
            return this.GetHardReferencedList().Where(func);
        }

        private void CleanupList()
        {
            // Rebuilds every WeakReference from the live targets, which drops the dead ones.
            this._InnerList = new List<System.WeakReference>(this.GetHardReferencedList().Select(t => new System.WeakReference(t)));
        }

        /// <summary>
        /// This will return a List of T types built from collecting all targets that aren't null from the _InnerList collection.
        /// </summary>
        private List<T> GetHardReferencedList()
        {
            List<T> HardReferencedList = new List<T>();
            foreach (System.WeakReference weakRef in this._InnerList)
            {
                T target = weakRef.Target as T;

                if (target != null)
                {
                    HardReferencedList.Add(target);
                }
            }
            return HardReferencedList;
        }
    }
}

using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.MVC
{
    [Serializable]
    public abstract class Controller : IDisposable
	{
		private bool _disposed = false;

		public delegate bool Navigation();

		public bool IsDisposed
		{
			get { return _disposed; }
		}

        # region Navigation

        /// <summary>
        /// Requests that the NavigationController perform a navigation from the active view to the view specified.
        /// Controllers and views use this function to forward navigation requests to the NavigationController
        /// </summary>
        /// <param name="view">The IView to navigate to</param>
        /// <returns>NavigationResult.Succeeded if the navigation was successful, 
        /// else NavigationResult.Cancelled if navigation was cancelled</returns>
        public virtual NavigationResult NavigateToView(IView view, Action onViewChangingCallback = null)
        {
            return NavigationController.Instance.NavigateToView(view, onViewChangingCallback);
        }

        #endregion Navigation

        #region Object Tracking
        /// <summary>
        /// Adds an entry even when the same object is already tracked, so a duplicate would have
        /// its disposal rule run twice.
        /// </summary>
        public void AddTrackedObject(object objectToTrack, DisposalRule disposalRule)
        {
            this._trackedObjects.Add(new TrackedObject(objectToTrack, disposalRule));
        }

        public void RemoveTrackedObject(object objectBeingTracked)
        {
            TrackedObject foundTrackedObject = null;

            foreach (var trackedObject in this._trackedObjects)
            {
                // Compares by reference and removes only the first match.
                if (trackedObject.ObjectToTrack == objectBeingTracked)
                {
                    foundTrackedObject = trackedObject;
                    break;
                }
            }

            if (foundTrackedObject != null)
            {
                this._trackedObjects.Remove(foundTrackedObject);
            }
        }

        public virtual void Dispose()
        {
            //Dispose the stuff we know about, but leave the Model alone, it is up to the derived classes to handle this.
            this.DisposeTrackedObjects();

            // Set after the tracked objects are handled, so IsDisposed reads false while they are
            // still being disposed.
            this._disposed = true;
        }

        public void DisposeTrackedObjects()
        {
            // Loops over a copy, because a disposal rule may call RemoveTrackedObject and change
            // the list while it is being walked.
            foreach (TrackedObject trackedObject in new List<TrackedObject>(this._trackedObjects))
            {
                trackedObject.PerformDisposalRule();
            }

            this._trackedObjects.Clear();
        }

        private List<TrackedObject> _trackedObjects = new List<TrackedObject>(4);
        #endregion
    }
}

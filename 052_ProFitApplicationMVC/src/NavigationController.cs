using ProFit.Framework.Components;
using Shared.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ProFit.Application.MVC
{
    public abstract class NavigationController : Controller, INavigationController
    {
        #region Events
        /// <summary>
        /// Handlers are held weakly, so a subscriber that is never unsubscribed can still be
        /// garbage collected.
        /// </summary>
        [WeakEvent("_viewChangingEvent")]
        public event EventHandler<ViewChangedEventArgs> ViewChanging
        {
            add { WeakMulticastDelegate<EventHandler<ViewChangedEventArgs>>.Add(ref this._viewChangingEvent, value); }
            remove { WeakMulticastDelegate<EventHandler<ViewChangedEventArgs>>.Remove(ref this._viewChangingEvent, value); }
        }

        [WeakEvent("_viewChangedEvent")]
        public event EventHandler<ViewChangedEventArgs> ViewChanged
        {
            add { WeakMulticastDelegate<EventHandler<ViewChangedEventArgs>>.Add(ref this._viewChangedEvent, value); }
            remove { WeakMulticastDelegate<EventHandler<ViewChangedEventArgs>>.Remove(ref this._viewChangedEvent, value); }
        }
        #endregion

        #region Construction
        protected NavigationController() : base()
        {
            // NullView stands in for "no screen yet", so ActiveView is never null and the first
            // navigation always counts as a change.
            this._activeView = new NullView();

            //Set this here and not Instance_ViewChanged, because our owner controller will be told about the view change before we get a chance to set the new controller.
            _instance = this;
        }
        #endregion

        #region override Controller
        public override void Dispose()
        {
            BasicLogManager.GetLogger(this.GetType()).Info("Disposing NavigationController.Instance (i.e AppController.Instance)");
            base.Dispose();
            // Cleared last, because base.Dispose may run code that still reads Instance.
            _instance = null;
        }
        #endregion

        #region Properties

        static public NavigationController Instance
        {
            get { return _instance; }
        }

        public IView ActiveView
        {
            get { return this._activeView; }
        }
        public virtual Controller ActiveController
        {
            // Follows the active view, so it is the NullView's controller until the first
            // navigation.
            get { return this.ActiveView.GetController(); }
        }

        
        #endregion

        #region override Controller
        /// <summary>
        /// Will tell all the observers registered that a view change is about to occur in case they want to be penitent.
        /// If all observers are ok with the pending view switch, then the view switch will occur and the observers are told the view switch has taken place.
        /// If at any point in time an observer deems it necessary for the view switch to halt, a member of the observers list throws an exception back here.
        /// At this time the navigation result is returned.
        /// </summary>
        /// <param name="view">navigate to this view</param>
        /// <returns>If the exception was a CancelException, NavigationResult.Cancelled is returned. Else, if the problem was something other than
        ///	a CancelException the navigation attempt is voided and NavigationResult.Failed is returned. Otherwise,
        /// NavigationResult.Succeeded is returned</returns>
        public override NavigationResult NavigateToView(IView view, Action onViewChangingCallback = null)
        {
            var oldView = this._activeView;

            // If the view is the same reference, we are already at it.
            if (oldView == view)
            {
                return NavigationResult.Succeeded;
            }

            BasicLogManager.GetLogger(this.GetType()).Info(
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "Performing navigation from {0} to {1}", this.ActiveView.GetViewDescription(), view.GetViewDescription()));

            try
            {
                // Handlers of ViewChanging may throw CancelException to veto the change; that is
                // returned as Cancelled before any state has changed.
                this._viewChangingEvent?.Invoke(this, new ViewChangedEventArgs(oldView, view));

                if (this.OnViewChanging(oldView, view))
                {
                    // The view is made active before the callback and OnViewChanged, so code run
                    // from them already sees the new ActiveView.
                    this._activeView = view;
                    this._navigationInProgress = true;

                    BasicLogManager.GetLogger(this.GetType()).Info("Navigation Started");

                    onViewChangingCallback?.Invoke();

                    this.OnViewChanged(oldView, view);

                    BasicLogManager.GetLogger(this.GetType()).Info("Navigation Complete");
                }

                // If the view wants to know the outcome of the navigation (for example, fitting window results need that)
                // we'll give it the opportunity
                if (view is INavigationResultProvider)
                {
                    return ((INavigationResultProvider)view).NavigationResult;
                }

                // Otherwise, we assume the reason we are here is because no error was thrown
                return NavigationResult.Succeeded;
            }
            catch (CancelException)
            {
                // Unlike a failure, a cancel does not restore _activeView; if the cancel happens
                // after the assignment, the new view stays active.
                return NavigationResult.Cancelled;
            }
            catch (System.Exception ex)
            {
                BasicLogManager.GetLogger(this.GetType()).Error("Navigation Failed", ex);

                // On any other exception the old view is put back, though the callback may already
                // have changed the caller's current view.
                this._activeView = oldView;
                return NavigationResult.Failed;
            }
            finally
            {
                this._navigationInProgress = false;
            }
        }
        #endregion

        #region virtual functions

        /// <summary>
        /// Derived classes override this to alter behavior about when a navigation attempt is okay. If a derived classes sees that some situation
        /// prevents a view change, the derived class will throw a CancelException which will result in a NavigationResult.Cancelled.
        /// </summary>
        /// <returns>True if SetCurrentView should proceed, false if it should abort.</returns>
        protected abstract bool OnViewChanging(IView oldtView, IView newView);

        /// <summary>
        /// Derived overrides must call the base method, or ViewChanged subscribers are never told.
        /// </summary>
        protected virtual void OnViewChanged(IView oldView, IView newView)
        {
            this._viewChangedEvent?.Invoke(this, new ViewChangedEventArgs(oldView, newView));
        }
        #endregion

        #region Fields

        private IView _activeView;
        static NavigationController _instance = null;

        bool _navigationInProgress = false;

        WeakMulticastDelegate<EventHandler<ViewChangedEventArgs>> _viewChangingEvent;
        WeakMulticastDelegate<EventHandler<ViewChangedEventArgs>> _viewChangedEvent;
        #endregion
    }
}

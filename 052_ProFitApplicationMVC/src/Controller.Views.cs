using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Base class for controllers that want to support the concept of available views being created, disposed, etc.
    /// Derived classes need only understand how to create their view. This class will handle caching, disposal, etc, of views
    /// and any supportive code necessary to ensure that after a requested creation of one of its views, that view is made the
    /// active (current) view in the controller.
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    /// <typeparam name="TView"></typeparam>
    /// <typeparam name="TViewType"></typeparam>
    public abstract class Controller<TModel, TView, TViewType> : Controller<TModel>
		where TModel : class
		where TView : class, IView
	{
		#region Abstract functions
		protected abstract TView CreateView(TViewType viewType);
		#endregion

		public Controller() : base()
		{
			this._views = new List<TView>();
		}

		/// <summary>
		/// Static per closed generic type, so every controller with the same TModel, TView and
		/// TViewType shares one default.
		/// </summary>
		public static TViewType DefaultViewType
		{
			get { return Controller<TModel, TView, TViewType>._defaultViewType; }
			set { Controller<TModel, TView, TViewType>._defaultViewType = value; }
		}

		/// <summary>
		/// Implicitly creates a view of the CurrentViewType if none exists
		/// </summary>
		public TView CurrentView
		{
			get
			{
				if (this._currentView == null)
				{
					// A missing view is created with the shared default type, whatever type was
					// asked for last; a null from CreateView returns null and a later read tries
					// again.
					SetCurrentView(this.CreateViewWithLogging(Controller<TModel, TView, TViewType>._defaultViewType)); 
				}

				return this._currentView;
			}
		}

		public bool HasCurrentView
		{
			get { return this._currentView != null; }
		}

        /// <summary>
        /// Returns the views currently known by this controller. Does not imply that these views are active.
        /// </summary>
        public IEnumerable<TView> Views
        {
            // Views are yielded lazily from the live list, so disposing or creating a view during
            // enumeration throws.
            get { foreach (var view in this._views) { yield return view; } }
        }

		/// <summary>
		/// DisposeView does not clear _currentView; if the disposed view was current it stays
		/// referenced.
		/// </summary>
		protected void DisposeView(TView view)
		{
			this._views.Remove(view);
			view.Dispose();
		}

		private void SetCurrentView(TView view)
		{
			//If this is the first time we've seen this view, track it as one we know about
			if (view != null && !this._views.Contains(view))
			{
				this._views.Add(view);
			}

			//If it's different than the current view, change the current view. Note that we don't check models are the same for different views.
			if (this._currentView != view)
			{
				this._currentView = view;
			}
		}

		/// <summary>
		/// Used by Controllers to get the NavigationController to actually navigate to the specified view. Includes the safeguard
		/// that if the specified view type is already active, that no navigation is needed at all.
		/// </summary>
		/// <param name="type"></param>
		public virtual NavigationResult NavigateToView(TViewType type)
		{
			TView newView = null;
			
			// Redirect first, so the shortcut and cache checks below see the view type that will
			// actually be shown.
			type = this.GetFinalDestination(type);

			//If we are the active controller and we are already at our requested view, we're done!
			if (AppController.Instance.ActiveController == this && this._currentView != null && this._currentView.IsViewType(type))
			{
				return NavigationResult.Succeeded;
			}

			//Otherwise, if we know about this view, use it. Else create it using the type we're pointing towards.
			foreach (var view in this._views)
			{
				// Reuses the first cached view of the requested type instead of creating a second
				// one.
				if (view.IsViewType(type))
				{
					newView = view;
					break;
				}
			}

			if (newView == null)
			{
				newView = this.CreateViewWithLogging(type);
			}

			if (newView == null)
			{
				// CreateView may return null for a type it does not support; navigation then fails
				// without raising any events.
				return NavigationResult.Failed;
			}

			// Let the navigator know we're going to another place
			return this.NavigateToView(newView, () =>
			{
				// The current view only changes once the navigator has accepted the change; on
				// cancel or failure it stays as before.
				this.SetCurrentView(newView);
			});
		}
		private TView CreateViewWithLogging(TViewType type)
		{
			BasicLogManager.GetLogger(this.GetType()).Info(this.GetType().Name + " creating view " + type);
			
			var view = CreateView(type);

			BasicLogManager.GetLogger(this.GetType()).Info("View creation finished");

			return view;
		}

		public override void Dispose()
		{
			if (this._views != null)
			{
				foreach (TView view in this._views)
				{
					// Views are disposed in place, and the list is set to null afterwards, so
					// navigating after Dispose throws.
					view?.Dispose();
				}
			}

			this._views = null;
			this._currentView = null;

			base.Dispose();
		}

		/// <summary>
		/// Allows an implementation to alter the final destination. This function is called when a 
		/// navigation request occurs, and allows the implementation to modify the view being navigated
		/// to. 
		/// 
		/// An example is when navigating to a fitting view, we support the notion that the client wants a 
		/// "fitting" view. At the moment, the actually kind of fitting view (major, economy, starter) happens here
		/// by using the products list to decide. The requesting object only tells us that it wants
		/// a "fitting" view.
		/// </summary>
		/// <param name="viewType">The view type being navigated to</param>
		/// <returns>The view type that matches the view type being requested, or null is none is found..</returns>
		protected virtual TViewType GetFinalDestination(TViewType viewType)
		{
			// Base class does nothing
			return viewType;
		}

		#region Fields
		private List<TView> _views;
		static private TViewType _defaultViewType;

		protected TView _currentView;
		#endregion
	}
}

/*
 * Event argument types that carry the views involved in navigation; ViewChangedEventArgs also
 * classifies a change as entering or leaving a fitting view.
 */
using System;

namespace ProFit.Application.MVC
{
    public class InitializeNavigationEventArgs : EventArgs
	{
		public InitializeNavigationEventArgs(IView view)
		{
			this.View = view;
		}

		public IView View { get; private set; }
	}

	public class ViewChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Built by the private constructor with both views null, so IsEnteringFitting and
		/// IsExitingFitting are both false.
		/// </summary>
		public static readonly ViewChangedEventArgs Empty;

		private IView _newView;
		private IView _oldView;

		static ViewChangedEventArgs()
		{
			Empty = new ViewChangedEventArgs();
		}

		private ViewChangedEventArgs() { }

		public ViewChangedEventArgs(IView oldView, IView newView)
		{
			this._oldView = oldView;
			this._newView = newView;
		}

		public IView NewView
		{
			get { return this._newView; }
		}
		public IView OldView
		{
			get { return this._oldView; }
		}

		public bool IsEnteringFitting
		{
			// True only when moving from a non-fitting view, including null, to an IFittingView;
			// moving from one fitting view to another gives false.
			get { return !(this._oldView is IFittingView) && this._newView is IFittingView; }
		}

		public bool IsExitingFitting
		{
			get { return !(this._newView is IFittingView) && this._oldView is IFittingView; }
		}
	}
}

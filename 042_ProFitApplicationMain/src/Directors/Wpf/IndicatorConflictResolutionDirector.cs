/*
 * Hosts the indicator conflict resolution view in a fitting dialog. The constructor sets the
 * dialog title, creates the view and a data context service provider over the state, and builds a
 * child container from that provider. On the first Show the view is wrapped in a Viewbox capped at
 * 650 high, and the view model is resolved and activated; Hide deactivates it. The view model's
 * close event sets the dialog result to cancelled or succeeded and forces the dialog closed.
 */
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ProFit.Framework.Components;
using ApplicationFittingViews = ProFit.Application.FittingViews;

namespace ProFit.Application.Main.Directors.Wpf
{
	public class IndicatorConflictResolutionDirector : FittingDirector
	{
		CompositionContainer _Container = null;

		public IndicatorConflictResolutionDirector(Dialogs.WPFFittingDialog parentDialog)
			: base(parentDialog)
		{
			parentDialog.Title = UITranslator.GetString((ProFitStringEnums.ProFitStringKeys)1729056);
			HostView = new ApplicationFittingViews.Indicators.IndicatorConflictResolutionView();
			ServiceProvider = new DataContextServiceProvider(State);
			this._Container = parentDialog.Controller.CreateFittingChildContainer(this.ServiceProvider);
		}

		protected ApplicationFittingViews.Indicators.IndicatorConflictResolutionViewModel IndicatorConflictResolutionViewModel { get; private set; }
		private ApplicationFittingViews.Indicators.IndicatorConflictResolutionView HostView { get; set; }
		private DataContextServiceProvider ServiceProvider { get; set; }

        public override void Show()
		{
			if (IsShowing == false)
			{
				var dialog = Dialog;
				// Uniform stretch with DownOnly shrinks the view to fit within 650 units of height
				// but never enlarges it.
				Viewbox vb = new Viewbox { MaxHeight = 650.0D, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
				vb.Child = HostView;
				dialog.Content = vb;
				ActivateViewModel();
			}
			base.Show();
		}

		public override void Hide()
		{
			DeactivateViewModel();
			base.Hide();
		}

		private void ActivateViewModel()
		{
			// The view model is resolved from the container on each activation and its close event
			// is subscribed; DeactivateViewModel undoes both and clears the data context.
			this.IndicatorConflictResolutionViewModel = _Container.GetExportedValue<ApplicationFittingViews.Indicators.IndicatorConflictResolutionViewModel>();
			this.IndicatorConflictResolutionViewModel.IsActive = true;
			this.IndicatorConflictResolutionViewModel.CloseCommandExecuted += IndicatorConflictResolutionViewModel_CloseCommandExecuted;
			this.HostView.DataContext = IndicatorConflictResolutionViewModel;
		}

		private void DeactivateViewModel()
		{
			// Expects ActivateViewModel to have run first, since it uses the view model that call
			// set.
			this.IndicatorConflictResolutionViewModel.CloseCommandExecuted -= IndicatorConflictResolutionViewModel_CloseCommandExecuted;
			this.HostView.DataContext = null;
			this.IndicatorConflictResolutionViewModel.IsActive = false;
		}

		void IndicatorConflictResolutionViewModel_CloseCommandExecuted(object sender, ApplicationFittingViews.AdjustmentBinding.CloseCommandEventArgs e)
		{
			// Nothing happens when there is no dialog.
			if (Dialog != null)
			{
				Dialog.Result = e.IsCanceled ? MVC.NavigationResult.Cancelled : MVC.NavigationResult.Succeeded;
				Dialog.ForceClose();
			}
		}

		public override void Dispose()
		{
			this._Container?.Dispose();
			base.Dispose();
		}
	}
}

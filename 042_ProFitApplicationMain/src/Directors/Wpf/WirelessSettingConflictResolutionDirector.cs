/*
 * Runs a fitting dialog that lets the user resolve a wireless setting conflict. The constructor
 * sets the dialog title, creates the view, and builds a child container over the fitting state.
 * Show places the view in the dialog and takes a view model from that container, and Hide detaches
 * it again. When the view model's close command fires, the dialog result is set to cancelled or
 * succeeded and the dialog is force-closed. Dispose releases the container.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.MVC;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class WirelessSettingConflictResolutionDirector : FittingDirector
    {
        /// <summary>
        /// This child container is created in the constructor, supplies the view model on each
        /// activation, and is disposed in Dispose.
        /// </summary>
        CompositionContainer _Container;

        public WirelessSettingConflictResolutionDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            parentDialog.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.String_RESOLVE_WIRELESSSETTING_CONFLICT);
            HostView = new WirelessSettingConflictResolutionView();
            ServiceProvider = new DataContextServiceProvider(State);
            _Container = parentDialog.Controller.CreateFittingChildContainer(ServiceProvider);
        }

        #region Properties

        protected WirelessSettingConflictResolutionViewModel? WirelessSettingConflictResolutionViewModel { get; private set; }

        private WirelessSettingConflictResolutionView HostView { get; set; }
        private DataContextServiceProvider ServiceProvider { get; set; }

        #endregion

        #region Public Method Overrides

        public override void Show()
        {
            // The content and view model are set only when the dialog is not already showing, so a
            // repeated Show does not subscribe to the close command a second time.
            if (!IsShowing)
            {
                // With DownOnly stretching, the view shrinks uniformly to fit a height of at most
                // 650 but is never enlarged.
                Dialog.Content = new System.Windows.Controls.Viewbox { MaxHeight = 650, Stretch = System.Windows.Media.Stretch.Uniform, StretchDirection = System.Windows.Controls.StretchDirection.DownOnly, Child = HostView };
                ActivateViewModel();
            }

            base.Show();
        }

        public override void Hide()
        {
            // This expects ActivateViewModel to have run first, because DeactivateViewModel
            // dereferences the view model it stored.
            DeactivateViewModel();

            base.Hide();
        }
        #endregion

        #region Private Methods

        private void ActivateViewModel()
        {
            WirelessSettingConflictResolutionViewModel = _Container.GetExportedValue<WirelessSettingConflictResolutionViewModel>();
            WirelessSettingConflictResolutionViewModel!.IsActive = true;

            // Hide removes this subscription in DeactivateViewModel.
            WirelessSettingConflictResolutionViewModel.CloseCommandExecuted += WirelessSettingConflictResolutionViewModel_CloseCommandExecuted;

            HostView.DataContext = WirelessSettingConflictResolutionViewModel;
        }

        private void DeactivateViewModel()
        {
            WirelessSettingConflictResolutionViewModel!.CloseCommandExecuted -= WirelessSettingConflictResolutionViewModel_CloseCommandExecuted;

            HostView.DataContext = null;
            WirelessSettingConflictResolutionViewModel!.IsActive = false;
        }

        private void WirelessSettingConflictResolutionViewModel_CloseCommandExecuted(object? sender, Application.FittingViews.AdjustmentBinding.CloseCommandEventArgs e)
        {
            if (Dialog != null)
            {
                // A canceled close maps to Cancelled and any other close maps to Succeeded;
                // nothing happens when the dialog is null.
                Dialog.Result = e.IsCanceled ? NavigationResult.Cancelled : NavigationResult.Succeeded;
                Dialog.ForceClose();
            }

        }
        #endregion

        #region IDisposable

        public override void Dispose()
        {
            _Container?.Dispose();
            base.Dispose();
        }

        #endregion
    }
}

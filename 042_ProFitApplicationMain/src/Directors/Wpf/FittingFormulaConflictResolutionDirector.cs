/*
 * Shows the fitting formula conflict resolution view in a dialog. The constructor sets the title,
 * creates the view, a DataContextServiceProvider over State and a child composition container, all
 * once. Each Show while not showing wraps the view in a Viewbox, fetches the view model from the
 * container, hooks its close event and binds it. Hide undoes this and relies on a prior Show. A
 * close request sets the dialog result and force-closes the dialog, and Dispose releases the
 * container.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Controls;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FittingFormulaConflict;
using ProFit.Application.Main.Dialogs;
using ProFit.Controls.General.WPF;

using PFR = ProFit.Framework.Components.UITranslator;
using PFK = ProFitStringEnums.ProFitStringKeys;
using ProFit.Application.MVC;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class FittingFormulaConflictResolutionDirector : FittingDirector
    {
        /// <summary>
        /// Created once in the constructor and kept until Dispose, so every activation draws its
        /// view model from the same container.
        /// </summary>
        private CompositionContainer _Container;

        public FittingFormulaConflictResolutionDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            parentDialog.Title = PFR.GetString(PFK.TPST_FittingFormulaConflictTitle);

            HostView = new FittingFormulaConflictResolutionView();

            ServiceProvider = new DataContextServiceProvider(State);
            _Container = parentDialog.Controller.CreateFittingChildContainer(ServiceProvider);

        }
        protected FittingFormulaConflictResolutionViewModel FittingFormulaConflictResolutionViewModel { get; private set; }

        private FittingFormulaConflictResolutionView HostView { get; set; }
        private DataContextServiceProvider ServiceProvider { get; set; }

        public override void Show()
        {
            if (!IsShowing)
            {
                WPFFittingDialog dialog = this.Dialog;

                // The Viewbox has a 650 height cap, Uniform stretch and DownOnly direction. A view
                // 800 high is therefore scaled down to 650 with its aspect ratio kept, while a
                // smaller view is never enlarged.
                dialog.Content = new Viewbox { Child = HostView, MaxHeight = 650, Stretch = System.Windows.Media.Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, };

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
            // The view model is fetched again on every activation, and the property always holds
            // the latest one.
            FittingFormulaConflictResolutionViewModel = _Container.GetExportedValue<FittingFormulaConflictResolutionViewModel>();
            FittingFormulaConflictResolutionViewModel.IsActive = true;
            FittingFormulaConflictResolutionViewModel.CloseCommandExecuted += FittingFormulaConflictResolutionViewModel_CloseCommandExecuted;

            HostView.DataContext = FittingFormulaConflictResolutionViewModel;
        }

        private void DeactivateViewModel()
        {
            // Dereferences the view model without a null check, so it assumes ActivateViewModel
            // has run.
            FittingFormulaConflictResolutionViewModel.CloseCommandExecuted -= FittingFormulaConflictResolutionViewModel_CloseCommandExecuted;
            HostView.DataContext = null;
            FittingFormulaConflictResolutionViewModel.IsActive = false;
        }

        private void FittingFormulaConflictResolutionViewModel_CloseCommandExecuted(object sender, CloseCommandEventArgs e)
        {
            if (Dialog != null)
            {
                // IsCanceled true maps to Cancelled, and false maps to Succeeded. The result is
                // set before ForceClose so it is in place when the dialog closes.
                Dialog.Result = e.IsCanceled ? NavigationResult.Cancelled : NavigationResult.Succeeded;
                Dialog.ForceClose();
            }
        }

        public override void Dispose()
        {
            _Container?.Dispose();

            base.Dispose();
        }
    }
}

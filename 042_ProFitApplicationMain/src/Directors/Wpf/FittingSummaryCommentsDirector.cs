/*
 * Runs the fitting summary comments dialog. The view is created in the constructor. A Show made
 * while the dialog is not showing places the view in the dialog, resolves a
 * FittingSummaryCommentsViewModel from a new fitting child container and binds it. Hide unbinds
 * the view and clears IsActive, a close command from the view model force-closes the dialog, and
 * Dispose releases the container.
 */
using System.ComponentModel.Composition.Hosting;
using System.Windows.Controls;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.FittingViews.FittingSummary;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class FittingSummaryCommentsDirector : FittingDirector
    {
        private FittingSummaryCommentsView view;
        private CompositionContainer container;
        private FittingSummaryCommentsViewModel viewModel;

        public FittingSummaryCommentsDirector(WPFFittingDialog parentDialog)
            : base(parentDialog)
        {
            parentDialog.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MyChoicesDataViewpointCommentsTitle);
            view = new FittingSummaryCommentsView();
        }

        public override void Show()
        {
            // Skipping activation while already showing avoids subscribing the close handler a
            // second time.
            if (!IsShowing)
            {
                Dialog.Content = view;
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
            container = _Controller.CreateFittingChildContainer();
            viewModel = container.GetExportedValue<FittingSummaryCommentsViewModel>();

            viewModel.CloseCommandExecuted += ViewModelOnCloseCommandExecuted;
            viewModel.IsActive = true;
            view.DataContext = viewModel;
        }

        private void ViewModelOnCloseCommandExecuted(object sender, CloseCommandEventArgs closeCommandEventArgs)
        {
            // The null check lets a close command arriving with no dialog attached do nothing.
            if (Dialog != null) Dialog.ForceClose();
        }

        /// <summary>
        /// This relies on ActivateViewModel having run, since viewModel is dereferenced without a
        /// null check.
        /// </summary>
        private void DeactivateViewModel()
        {
            view.DataContext = null;
            viewModel.IsActive = false;
        }

        public override void Dispose()
        {
            // The container is null when the dialog was never shown.
            container?.Dispose();

            base.Dispose();
        }
    }
}

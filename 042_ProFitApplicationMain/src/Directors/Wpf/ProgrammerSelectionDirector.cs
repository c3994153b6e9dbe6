/*
 * Shows the programmer selection panel inside a WPFDialog. Each Show creates a new view model over
 * the communications controller's ProgrammerManager, subscribes to its cancel event and binds it.
 * Hide or cancel unsubscribes, disposes the view model and clears the binding.
 */
using ProFit.Application.GlobalViews.ProgrammerSelection;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    using System;

    using ProFit.Application.Main.Dialogs;
    using ProFit.Framework.Communications;

    public class ProgrammerSelectionDirector
    {
        public ProgrammerSelectionDirector(WPFDialog parentWindow)
        {
            this.ParentWindow = parentWindow;
            this.ParentWindow.RecenterOnResize = true;
            // The dialog re-centres when its size changes and is capped at 500 device-independent
            // units tall.
            this.ParentWindow.MaxHeight = 500;

            this.HostPanel = new ProgrammerSelectionPanel();
        }

        protected ProgrammerSelectionViewModel ProgrammerSelectionViewModel { get; private set; }

        private ProgrammerSelectionPanel HostPanel { get; }

        private WPFDialog ParentWindow { get; }

        public void Show()
        {
            this.ActivateViewModel();
            this.ParentWindow.Content = this.HostPanel;
            this.ParentWindow.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ID_ManageProgrammers);
        }

        public void Hide()
        {
            this.DeactivateViewModel();
        }

        private void ActivateViewModel()
        {
            this.ProgrammerSelectionViewModel = new ProgrammerSelectionViewModel(ProFitController.Instance.CommunicationsController.ProgrammerManager);

            this.ProgrammerSelectionViewModel.CancelCommandExecuted += this.ProgrammerSelectionViewModel_CancelCommandExecuted;

            this.HostPanel.DataContext = this.ProgrammerSelectionViewModel;
        }

        /// <summary>
        /// Cancel closes the dialog and then tears down the view model; DeactivateViewModel checks
        /// for null, so a later Hide only clears the DataContext again.
        /// </summary>
        private void ProgrammerSelectionViewModel_CancelCommandExecuted(object sender, EventArgs e)
        {
            if (this.ParentWindow != null)
            {
                this.ParentWindow.ForceClose();
            }

            this.DeactivateViewModel();
        }

        private void DeactivateViewModel()
        {
            if (this.ProgrammerSelectionViewModel != null)
            {
                // The event is detached before disposal so the disposed view model keeps no
                // reference back to this director.
                this.ProgrammerSelectionViewModel.CancelCommandExecuted -= this.ProgrammerSelectionViewModel_CancelCommandExecuted;
                this.ProgrammerSelectionViewModel.Dispose();
                this.ProgrammerSelectionViewModel = null;
            }

            // DataContext is cleared even when no view model existed.
            this.HostPanel.DataContext = null;
        }
    }
}

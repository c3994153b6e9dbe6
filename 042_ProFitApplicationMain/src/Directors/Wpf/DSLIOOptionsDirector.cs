/*
 * Hosts the DSL i/o options view in a fitting dialog. When Show runs while the director is not
 * already showing, it sets the view as the dialog content, builds a child composition container,
 * takes the view model from it, hooks the view model's close event and activates it. Hide reverses
 * the activation and unhooks the event, so it relies on Show having run first. A close request
 * force-closes the dialog and can then start a DSLio best fit on the current side. Dispose
 * releases the container.
 */
using System;
using PFR = ProFit.Framework.Components.UITranslator;
using PFK = ProFitStringEnums.ProFitStringKeys;
using System.ComponentModel.Composition.Hosting;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.DSLIOOptions;
using ProFit.Application.Main.Dialogs;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class DSLIOOptionsDirector : FittingDirector
    {
        #region Member Variables

        /// <summary>
        /// Created once in the constructor and reused each time the dialog is shown.
        /// </summary>
        private DSLIOOptionsView _view;
        private DSLIOOptionsViewModel _viewModel;
        private CompositionContainer _container;
        private DataContextServiceProvider _serviceProvider;

        #endregion Member Variables

        #region Constructors

        public DSLIOOptionsDirector(WPFFittingDialog parentDialog)
            : base(parentDialog)
        {
            parentDialog.Title = PFR.GetString(PFK.TPST_DslIOTitle);
            _view = new DSLIOOptionsView();
        }
        #endregion Constructors

        #region FittingDirector members

        public override void Show()
        {
            if (!IsShowing)
            {
                Dialog.Content = _view;

                // The container is kept in a field so that Dispose can release it.
                _container = _Controller.CreateFittingChildContainer();
                _serviceProvider = _container.GetExportedValue<DataContextServiceProvider>();
                _viewModel = _container.GetExportedValue<DSLIOOptionsViewModel>();

                // This subscription is what lets the view model close the dialog. Hide removes it
                // again.
                _viewModel.CloseCommandExecuted += _viewModel_CloseCommandExecuted;
                _viewModel.IsActive = true;
                _view.DataContext = _viewModel;
            }

            base.Show();
        }

        public override void Hide()
        {
            // Reads _viewModel without a null check, so it assumes Show has already assigned it.
            _viewModel.IsActive = false;
            _viewModel.CloseCommandExecuted -= _viewModel_CloseCommandExecuted;
            base.Hide();
        }

        #endregion

        #region Private Methods
        private void _viewModel_CloseCommandExecuted(object sender, DSLIOOptionsDialogCloseEventArgs e)
        {
            // The dialog closes before any best fit starts, so a best fit only runs after the
            // options dialog is gone.
            Dialog.ForceClose();
            if (e.DoBestFit)
            {
                try
                {
                    ApplicationCursorManager.SetCursor(CursorType.ApplicationBusy);
                    // The two prompt flags are combined with a bitwise OR, so both prompt
                    // conditions apply to this best-fit attempt.
                    Controller.Model.TryExecuteBestFit(Controller.FittingModel.CurrentSide, BestFitMode.DSLio,
                        BestFitPromptConditions.PromptForBestFitOverwriteIfAlreadyPerformed | BestFitPromptConditions.PromptForTargetAvailability);
                }
                finally
                {
                    // Sits in a finally block, so the busy cursor is restored even if the best fit
                    // throws.
                    ApplicationCursorManager.RestoreFromCursor(CursorType.ApplicationBusy);
                }
            }
        }
        #endregion Private Methods

        #region IDisposable Implementation

        public override void Dispose()
        {
            _container?.Dispose();

            base.Dispose();
        }
        #endregion IDisposable Implementation
    }
}

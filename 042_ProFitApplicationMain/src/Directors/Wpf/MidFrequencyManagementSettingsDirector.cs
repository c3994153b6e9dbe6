/*
 * Hosts the feedback canceller mid-frequency management settings in a fitting dialog and wraps
 * each editing session in one undo transaction. Show opens the transaction with a new Guid that is
 * also given to the view model. Hide commits the transaction when the view model reports changes
 * and rolls it back otherwise.
 */
using System;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FeedbackCanceller;
using ProFit.Application.Main.Dialogs;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class MidFrequencyManagementSettingsDirector : FittingDirector
    {
        private FeedbackCancellerMidFrequencyManagementViewModel _viewModel;

        public MidFrequencyManagementSettingsDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            parentDialog.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ID_MidFrequencyManagementSettings);
            parentDialog.SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, "MidFrequencyManagementSettingsDialog");
            // The callback lets the view model close the dialog through ForceClose.
            _viewModel = new FeedbackCancellerMidFrequencyManagementViewModel(new DataContextServiceProvider(State), () => parentDialog.ForceClose());
        }

        public override void Dispose()
        {
            _viewModel?.Dispose();
            _viewModel = null;
            base.Dispose();
        }

        public override void Show()
        {
            if (!IsShowing)
            {
                Guid undoId = Guid.NewGuid();
                // The same Guid goes to the view model and to UndoTransactionBegin, linking the
                // view model's edits to this transaction.
                _viewModel.UndoSyncId = undoId;
                GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ID_MidFrequencyManagementSettings), undoId);

                // A new settings control is created for each show, bound to the single view model
                // built in the constructor.
                Dialog.Content = new FeedbackCancellerMidFrequencyManagementSettingsControl() { DataContext = _viewModel };
                _viewModel.IsActive = true;
                InitializeDirector();
            }

            base.Show();
        }

        public override void Hide()
        {
            // IsActive is set only by Show, so the transaction is ended or rolled back at most
            // once per show.
            if (_viewModel.IsActive)
            {
                if (_viewModel.HasChanges)
                {
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
                }
                else
                {
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
                }

                _viewModel.IsActive = false;
            }

            base.Hide();
        }
    }
}

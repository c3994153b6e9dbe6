using System;
using System.Globalization;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFitStringEnums;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using Zenrovio.Shared.Controls.WPF;
using System.Collections.Generic;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Drives the modal sequence: user conflicts, admin access changes, download, review, then
    /// upload and completion. Each dialog's Cancel asks to confirm; No reopens that same step, Yes
    /// rolls back via ConnectToCloudCancel.
    /// </summary>
    public class ConnectToCloudWorkflow
    {
        #region private fields
        private readonly SqlDatabaseManager _sqlDbManager;
        private readonly ValidationData _keyValidationData;
        private readonly Action _exitWorkflow;
        private readonly Action _exitAndResetLogin;
        private DownloadDataViewModel _downloadDataViewModel;
        private UserConflictViewModel _userConflictViewModel;
        private List<IUserConflictData> _userConflictList;
        private bool _displayConflict;
        private bool _displayAdminAccess;
        private readonly bool _isRestartRequired;
        private readonly Action _errorCallback;
        #endregion

        #region constructor
        /// <summary>
        /// ConnectToCloudWorkflow constructor.
        /// </summary>
        /// <param name="sqlDatabaseManager">The SQL database manager</param>
        /// <param name="validationData">The machine key validation data</param>
        /// <param name="exitWorkflow">The exit workflow action</param>
        /// <param name="exitAndResetLogin">The exit and reset login action</param>
        /// <param name="restartRequired">Flag to determine if a restart is required</param>
        /// <param name="errorCallback">Callback for error handling</param>
        public ConnectToCloudWorkflow(SqlDatabaseManager sqlDatabaseManager, ValidationData validationData, Action exitWorkflow, Action exitAndResetLogin, bool restartRequired, 
            Action errorCallback)
        {
            _sqlDbManager = sqlDatabaseManager;
            _keyValidationData = validationData;
            _exitWorkflow = exitWorkflow;
            _exitAndResetLogin = exitAndResetLogin;
            _isRestartRequired = restartRequired;
            _errorCallback = errorCallback;

            // The company id is set for tracking as soon as the workflow exists, before any dialog
            // is shown.
            PatientBaseRoot.Instance.DataTrackingManager.CompanyId = _keyValidationData.CompanyId;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Gets the user conflict list and which type of conflict
        /// view must be displayed for.
        /// </summary>
        public void ContinueConnectToCloudWorkflow()
        {
            // Exceptions from any step, including nested dialogs, land here, are logged, and
            // trigger the error rollback.
            try
            {
                GetUserConflictDataList();
                if (_displayConflict)
                {
                    DisplayUserConflictView();
                }
                else if (_displayAdminAccess)
                {
                    DisplayAdminAccessChangeView();
                }
                else
                {
                    DisplayDownloadDataView();
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Error(string.Format(CultureInfo.InvariantCulture,
                        "PatientBase -  exception occurred attempting to connect to cloud, exception={0}", ex), null);
                DisplayErrorMessage();
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Gets the list of users whose conflicts need to be resolved and
        /// determines which conflict views must be displayed.
        /// </summary>
        private void GetUserConflictDataList()
        {
            // Flags are reset because conflicts are fetched again each time the workflow
            // continues.
            _displayConflict = false;
            _displayAdminAccess = false;

            _userConflictList = _sqlDbManager.ResolveUserConflicts(_keyValidationData.CompanyId);
            //Determine which user conflict view to display based on the conflict needing to be resolved.
            if (_userConflictList != null)
            {
                foreach (IUserConflictData userConflictDataView in _userConflictList)
                {
                    // Rename counts for both views, so a rename shows the conflict dialog and then
                    // the admin access dialog.
                    if ((userConflictDataView.ConflictType == ConflictType.Delete) ||
                        (userConflictDataView.ConflictType == ConflictType.Rename))
                    {
                        _displayConflict = true;
                    }
                    if ((userConflictDataView.ConflictType == ConflictType.Downgrade) ||
                        (userConflictDataView.ConflictType == ConflictType.Rename))
                    {
                        _displayAdminAccess = true;
                    }
                }
            }
        }
   
        /// <summary>
        /// Displays the UserConflictView.
        /// </summary>
        private void DisplayUserConflictView()
        {
            // The view model is kept so that navigating back after a declined cancel shows the
            // user's earlier choices.
            if (_userConflictViewModel == null)
            {
                _userConflictViewModel = new UserConflictViewModel(_userConflictList);
            }

            _userConflictViewModel.ShowModalDialog(
                new UserConflictView(),
                _userConflictViewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.GenericProFitPatientBaseDialogTitle), false, false, true);

            // If OK is hit then continue with the operation. Otherwise stop processing.
            if (_userConflictViewModel.Result)
            {
                OnUserConflictResolved();
            }
            else
            {
                // Declining the cancel prompt reopens this same view, recursing rather than
                // looping.
                DisplayCancelCloudConnectMessage(DisplayUserConflictView);
            }
        }

        /// <summary>
        /// Continue with the cloud connect workflow once the user conflict data has been handled.
        /// </summary>
        private void OnUserConflictResolved()
        {
            if (_displayAdminAccess)
            {
                DisplayAdminAccessChangeView();
            }
            else
            {
                DisplayDownloadDataView();
            }
        }

        /// <summary>
        /// Displays the AdminAccessChangeView.
        /// </summary>
        private void DisplayAdminAccessChangeView()
        {
            // A new view model is built each time, so the list is rebuilt from the conflict data
            // when the step is revisited.
            AdminAccessChangeViewModel viewModel = new AdminAccessChangeViewModel(_userConflictList);

            viewModel.ShowModalDialog(
                new AdminAccessChangeView(), 
                viewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.GenericProFitPatientBaseDialogTitle), false, false, true);

            // If OK is hit then continue with the operation. Otherwise stop processing.
            if (viewModel.Result)
            {
                DisplayDownloadDataView();
            }
            else
            {
                DisplayCancelCloudConnectMessage(DisplayAdminAccessChangeView);
            }
        }

        /// <summary>
        /// Displays the download data view to start syncing data in the cloud workflow.
        /// </summary>
        private void DisplayDownloadDataView()
        {
            if (_downloadDataViewModel == null)
            {
                // HandleCloudConnectError is passed so sync failures during download run the
                // rollback and error callback.
                _downloadDataViewModel = new DownloadDataViewModel(_keyValidationData, _userConflictList, _sqlDbManager, HandleCloudConnectError);
            }
            else
            {
                // On revisit the existing view model re-registers its sync events, which suggests
                // they are released when it closes.
                _downloadDataViewModel.RegisterSyncEvents();
            }

            _downloadDataViewModel.ShowModalDialog(
                new DownloadDataView(),
                _downloadDataViewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.GenericProFitPatientBaseDialogTitle), false, false, true);

            // If OK is hit then continue with the operation. Otherwise stop processing.
            if (_downloadDataViewModel.Result)
            {
                DisplayReviewAndConfirmView();
            }
            else
            {
                DisplayCancelCloudConnectMessage(DisplayDownloadDataView);
            }
        }

        /// <summary>
        /// Show sync error and revert back to standalone.
        /// </summary>
        /// <param name="exception">the aggregate exception</param>
        private void HandleCloudConnectError(AggregateException exception)
        {
            DisplayErrorMessage();
        }

        /// <summary>
        /// Displays the error message.
        /// </summary>
        private void DisplayErrorMessage()
        {
            SimpleCustomWpfMessageBox.Show(
                PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ConnectToCloudErrorHeader),
                PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ConnectToCloudErrorMessage),
                Shared.Framework.MVVM.MessageBoxButtons.OK,
                CustomMessageBoxIcon.Error,
                "PatientBaseErrorDialog");

            ExitConnectToCloudOnError();
        }

        /// <summary>
        /// Rollback cloud connect changes on error.
        /// </summary>
        private void ExitConnectToCloudOnError()
        {
            // Rolls back local connect changes before the caller's error callback runs.
            _sqlDbManager?.ConnectToCloudCancel();
            _errorCallback?.Invoke();
        }

        /// <summary>
        /// Displays the ReviewAndConfirmView
        /// </summary>
        private void DisplayReviewAndConfirmView()
        {
            ReviewAndConfirmViewModel viewModel = null;

            try
            {
                // The wait cursor covers constructing the review view model, which takes the
                // database manager; finally restores it even if that throws.
                ApplicationCursorManager.SetCursor(CursorType.Wait);
                viewModel = new ReviewAndConfirmViewModel(_sqlDbManager);
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
            }

            viewModel.ShowModalDialog(
                new ReviewAndConfirmView(),
                viewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ReviewAndConfirmDialogTitle), false, false, true);

            // If OK is hit then continue with the operation. Otherwise stop processing.
            if (viewModel.Result)
            {
                OnConfirmationAccepted();
            }
            else
            {
                DisplayCancelCloudConnectMessage(DisplayReviewAndConfirmView);
            }
        }

        /// <summary>
        /// Displays the cancel cloud connect message.
        /// </summary>
        /// <param name="navigateBackAction">The action to take if the cancel cloud connect is not selected</param>
        private void DisplayCancelCloudConnectMessage(Action navigateBackAction)
        {
            string resultMessage = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CancelCloudConnectHeader);

            string result = SimpleCustomWpfMessageBox.Show(
            PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CancelCloudConnectMessage) + Environment.NewLine,
              resultMessage,
              Shared.Framework.MVVM.MessageBoxButtons.YesNo,
              CustomMessageBoxIcon.Warning,
              "CancelCloudConnectDialog");

            // Only an explicit Yes cancels; any other result navigates back to the step that
            // offered the cancel.
            if (result == CustomMessageBoxResult.Yes)
            {
                CancelCloudConnectWorkflow();
            }
            else
            {
                navigateBackAction.Invoke();
            }
        }

        /// <summary>
        /// Acceptance of the confirmation dialog saves all of the changes made to the database. 
        /// Once finished, the upload to cloud dialog is shown. 
        /// </summary>
        private void OnConfirmationAccepted()
        {
            // Commit happens before the upload dialog opens, so a cancel afterwards no longer
            // rolls back; the upload result is not checked.
            _sqlDbManager?.ConnectToCloudCommit();
            PatientBaseRoot.Instance.DataTrackingManager.JoinCloudFinished = true;
            // The restart flag goes to the shared sync status and also to the completion dialog.
            SyncStatusViewModel.Instance.NeedToRestart = _isRestartRequired;

            UploadDataViewModel viewModel = new UploadDataViewModel();
            viewModel.ShowModalDialog(
                new UploadDataView(),
                viewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.GenericProFitPatientBaseDialogTitle), false, false, true);
            ShowCloudSetupSuccessViewModel();
        }

        /// <summary>
        /// Shows the cloud setup complete dialog and exits the workflow.
        /// </summary>
        private void ShowCloudSetupSuccessViewModel()
        {
            CloudSetupCompleteViewModel viewModel = new CloudSetupCompleteViewModel(_isRestartRequired);
            viewModel.ShowModalDialog(
                new CloudSetupCompleteView(),
                viewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.GenericProFitPatientBaseDialogTitle), false, false, true);

            //exit workflow and reset the login
            _exitAndResetLogin.Invoke();
        }

        /// <summary>
        /// Cancels the cloud connect workflow.
        /// </summary>
        private void CancelCloudConnectWorkflow()
        {
            // Cancel rolls back pending connect changes before leaving; the exit action is not
            // null-checked, unlike the manager.
            _sqlDbManager?.ConnectToCloudCancel();

            _exitWorkflow.Invoke();
        }
        #endregion
    }
}
